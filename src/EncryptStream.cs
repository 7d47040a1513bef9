/*
 * Two FileStream subclasses alter bytes on their way to disk. XorEncyptStream XORs every byte with
 * KEY when writing and again when reading; XOR with the same byte undoes itself, so a file written
 * through it reads back as the original through it. OffsetEncyptStream only alters writing,
 * placing random bytes ahead of the data, and reads pass straight through.
 */
using System;
using System.IO;

public class XorEncyptStream : FileStream
{
    private const byte KEY = 29;    // 用于异或算法的常量

    public XorEncyptStream(string path, FileMode mode, FileAccess access, FileShare share,
        int bufferSize, bool useAsync) : base(path, mode, access, share, bufferSize, useAsync)
    {
    }

    public XorEncyptStream(string path, FileMode mode) : base(path, mode)
    {
    }

    public override int Read(byte[] array, int offset, int count)
    {
        var result = base.Read(array, offset, count);
        // Only the result bytes actually filled, counted from offset, are decoded; at end of file
        // result is 0 and the buffer is untouched.
        for (int i = offset; i < offset + result; i++)
        {
            array[i] = (byte)(array[i] ^ KEY);
        }

        return result;
    }

    public override void Write(byte[] array, int offset, int count)
    {
        // A copy is XORed, so the caller's buffer stays as it was.
        byte[] xorArray = (byte[])array.Clone();
        for (int i = offset; i < offset + count && i < array.Length; i++)
        {
            xorArray[i] = (byte)(array[i] ^ KEY);
        }

        base.Write(xorArray, offset, count);
    }
}

public class OffsetEncyptStream : FileStream
{
    public OffsetEncyptStream(string path, FileMode mode, FileAccess access, FileShare share,
        int bufferSize, bool useAsync) : base(path, mode, access, share, bufferSize, useAsync)
    {
    }

    public OffsetEncyptStream(string path, FileMode mode) : base(path, mode)
    {
    }


    /// <summary>
    /// 在头部添加随机字节
    /// </summary>
    public override void Write(byte[] array, int offset, int count)
    {
        // Each call gets its own 13-byte prefix, so a 100-byte Write puts 113 bytes in the file
        // and two Writes carry two prefixes.
        byte[] offsetBuffer = new byte[13];
        Random ran= new Random();
        ran.NextBytes(offsetBuffer);
        var bufferWithOffset = new byte[count + offsetBuffer.Length];
        Buffer.BlockCopy(offsetBuffer, 0, bufferWithOffset, 0, offsetBuffer.Length);
        Buffer.BlockCopy(array, offset, bufferWithOffset, offsetBuffer.Length, count);
        
        
        base.Write(bufferWithOffset, 0, bufferWithOffset.Length);
    }
}
