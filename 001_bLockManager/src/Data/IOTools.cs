using System.IO;

namespace bLockManager.Data
{
    public static class IOTools
    {
        /// <summary>
        /// Deletes a folder with everything in it; a folder that does not exist is left alone.
        /// </summary>
        public static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
