using System;
using System.IO;

namespace Conference.Shared
{
    /// <summary>
    /// Local folders of the app, under its private data folder: HOME, which Android sets to the
    /// app's own files folder.
    /// </summary>
    public static class Config
    {
        static string DataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        public static string LibraryDirectory => Created(Path.Combine(DataDirectory, "Library"));

        public static string DocumentsDirectory => Created(Path.Combine(DataDirectory, "Documents"));

        static string Created(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
