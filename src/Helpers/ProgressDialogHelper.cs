using Android.App;
using Android.Content;

namespace Conference.Helpers
{
    public static class ProgressDialogHelper
    {
        /// <summary>
        /// A "please wait" dialog that the user cannot dismiss; shown by the caller.
        /// </summary>
        public static ProgressDialog Create(Context context)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetMessage(context.GetString(Resource.String.please_wait));
            dialog.SetCancelable(false);
            return dialog;
        }
    }
}
