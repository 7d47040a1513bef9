/*
 * Checks both encrypting file streams byte for byte: the XOR stream stores and reads back through
 * the file, and the offset stream writes thirteen bytes ahead of each Write call's data.
 */
using System.IO;
using Xunit;

public class EncryptStreamTests
{
    [Fact]
    public void XorStreamStoresEachByteXoredWith29AndReadsItBack()
    {
        string path = Path.GetTempFileName();
        using (XorEncyptStream stream = new XorEncyptStream(path, FileMode.Create))
        {
            stream.Write(new byte[] { 0, 29, 200 }, 0, 3);
        }

        // 0 and 29 swap places under the XOR, and 200 ^ 29 is 213.
        Assert.Equal(new byte[] { 29, 0, 200 ^ 29 }, File.ReadAllBytes(path));
        byte[] read = new byte[3];
        using (XorEncyptStream stream = new XorEncyptStream(path, FileMode.Open))
        {
            Assert.Equal(3, stream.Read(read, 0, 3));
        }

        Assert.Equal(new byte[] { 0, 29, 200 }, read);
    }

    [Fact]
    public void OffsetStreamPutsThirteenBytesBeforeEachChunk()
    {
        string path = Path.GetTempFileName();
        using (OffsetEncyptStream stream = new OffsetEncyptStream(path, FileMode.Create))
        {
            // Offset 1 and count 2 mean only the bytes 1 and 2 of this array are written.
            stream.Write(new byte[] { 9, 1, 2, 3 }, 1, 2);
            stream.Write(new byte[] { 4 }, 0, 1);
        }

        byte[] file = File.ReadAllBytes(path);
        Assert.Equal(13 + 2 + 13 + 1, file.Length);
        Assert.Equal(new byte[] { 1, 2 }, file[13..15]);
        // The second chunk's thirteen bytes fill positions 15 to 27, so its one data byte lands at
        // 28; the content of the padding is not checked.
        Assert.Equal(4, file[28]);
    }
}
