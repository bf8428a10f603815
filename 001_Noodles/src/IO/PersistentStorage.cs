using System;
using System.IO;

namespace Noodles.IO
{
    /// <summary>
    /// The app's own storage folder: NOODLES_STORAGE when that is set, otherwise a folder named
    /// after the application under the user's local application data. Paths are relative to it
    /// and use '/'.
    /// </summary>
    public static class PersistentStorage
    {
        private static string m_root;

        public static void Initialize(Noodles.Game.NoodlesGame shell)
        {
            m_root = Environment.GetEnvironmentVariable("NOODLES_STORAGE");
            if (String.IsNullOrEmpty(m_root))
            {
                m_root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), shell.ApplicationName());
            }
            Directory.CreateDirectory(m_root);
        }

        public static string RootFolder()
        {
            return m_root;
        }

        /// <summary>
        /// Opens a file for reading and writing, creating the folders on its path.
        /// </summary>
        public static FileStream GetFileStream(string path, FileMode mode)
        {
            string fullPath = Path.Combine(m_root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            return new FileStream(fullPath, mode, FileAccess.ReadWrite);
        }

        public static bool FileExists(string path)
        {
            return File.Exists(Path.Combine(m_root, path));
        }

        /// <summary>
        /// Every file in storage, sub-folders included, as relative paths such as "Editor/a.xml".
        /// </summary>
        public static string[] GetFilesNames()
        {
            string[] files = Directory.GetFiles(m_root, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetRelativePath(m_root, files[i]).Replace(Path.DirectorySeparatorChar, '/');
            }
            return files;
        }
    }
}
