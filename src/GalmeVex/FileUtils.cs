using System.IO;

namespace GalmeVex
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Writes the bytes to path, replacing a file that is there.
        /// </summary>
        public static void CreateFile(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
