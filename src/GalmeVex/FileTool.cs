using System.IO;

namespace GalmeVex
{
    /// <summary>
    /// 文件夹工具
    /// </summary>
    public static class FileTool
    {
        /// <summary>
        /// Creates the folder, with its parents, when it is missing.
        /// </summary>
        public static void CreatPath(string folder)
        {
            Directory.CreateDirectory(folder);
        }
    }
}
