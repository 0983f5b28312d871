using System.IO.Compression;

namespace Brarovo.Framework.Common
{
    /// <summary>
    /// Zip archives of folders.
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// Writes a new archive at zipPath holding the files of folder, with paths relative to it.
        /// </summary>
        public static void ZipDir(string zipPath, string folder)
        {
            ZipFile.CreateFromDirectory(folder, zipPath);
        }
    }
}
