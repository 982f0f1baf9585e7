/*
 * Keeps two yes/no flags across starts: signed in, and first sync finished. Both live in one
 * private shared-preferences file named by PREFERENCES. Every setter goes through Set, and only
 * the synced flag is read here.
 */
using Android.Content;

namespace Conference.Helpers
{
    /// <summary>
    /// Whether this device is signed in and has finished its first sync, kept across starts.
    /// </summary>
    public static class LoginHelper
    {
        const string PREFERENCES = "Login";
        const string LOGGED_IN = "LoggedIn";
        const string SYNCED = "Synced";

        public static void SetLoggedIn(Context context, bool value) => Set(context, LOGGED_IN, value);

        public static void SetSynced(Context context, bool value) => Set(context, SYNCED, value);

        public static bool IsSynced(Context context) => context.GetSharedPreferences(PREFERENCES, FileCreationMode.Private).GetBoolean(SYNCED, false);

        /// <summary>
        /// Commit writes synchronously, so a flag set just before another activity starts is
        /// already stored when that activity reads it.
        /// </summary>
        static void Set(Context context, string key, bool value)
        {
            var edit = context.GetSharedPreferences(PREFERENCES, FileCreationMode.Private).Edit();
            edit.PutBoolean(key, value);
            edit.Commit();
        }
    }
}
