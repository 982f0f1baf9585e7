using System.IO;

namespace Conference.Shared.Helpers
{
    /// <summary>
    /// App settings kept on the device across starts.
    /// </summary>
    public static class Settings
    {
        static string UserIDPath => Path.Combine(Config.LibraryDirectory, "UserID");

        /// <summary>
        /// The signed-in user's ID, 0 before the profile was first synced.
        /// </summary>
        public static int UserID
        {
            get { return File.Exists(UserIDPath) && int.TryParse(File.ReadAllText(UserIDPath), out var id) ? id : 0; }
            set { File.WriteAllText(UserIDPath, value.ToString()); }
        }
    }
}
