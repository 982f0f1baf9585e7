using Android.App;
using Android.Content;
using Android.Views.InputMethods;

namespace Conference.Helpers
{
    public static class KeyboardHelper
    {
        /// <summary>
        /// Closes the on-screen keyboard of the focused view, if any.
        /// </summary>
        public static void HideKeyboard(Activity activity)
        {
            var view = activity?.CurrentFocus;
            if (view == null)
                return;
            var input = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            input.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }
    }
}
