using Conference.Adapters;

namespace Conference.Helpers
{
    public static class JavaHelper
    {
        /// <summary>
        /// The managed object behind a Java object that an adapter handed out (a spinner's
        /// SelectedItem, a filter's values); null if it holds none of that type.
        /// </summary>
        public static T GetInstance<T>(Java.Lang.Object obj) where T : class
        {
            if (obj is JavaObject<T> wrapper)
                return wrapper.Value;

            return obj as T;
        }
    }
}
