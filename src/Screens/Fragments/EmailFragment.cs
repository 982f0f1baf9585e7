/*
 * Lets the user type a message for one delegate, identified by the user ID in the arguments, and
 * posts it with that ID to the server's e-mail endpoint. The send button runs an async send that
 * checks the text and disables the button while posting. It then either closes the dialog with a
 * confirmation, or reports the error and enables the button again.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using Conference.Shared.Helpers;
using Conference.Shared.ViewModel;

namespace Conference.Screens.Fragments
{
    /// <summary>
    /// A dialog to write an e-mail to a delegate who is not active in the app; the server sends it.
    /// </summary>
    public class EmailFragment : Android.Support.V4.App.DialogFragment
    {
        public const string URL_EMAIL = ApiClient.ApiUrl + "/api/conference/email";
        const string USER_ID = "UserID";

        int userID;
        EditText etMessage;
        Button btnSend;
        Button btnCancel;

        public static EmailFragment NewInstance(int userID)
        {
            var args = new Bundle();
            args.PutInt(USER_ID, userID);
            return new EmailFragment { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Missing arguments leave the ID at 0.
            userID = Arguments?.GetInt(USER_ID) ?? 0;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_email, container, false);
            etMessage = view.FindViewById<EditText>(Resource.Id.etEmailMessage);
            btnSend = view.FindViewById<Button>(Resource.Id.btnEmailSend);
            btnCancel = view.FindViewById<Button>(Resource.Id.btnEmailCancel);
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Handlers are attached here and removed in OnPause, so each resume adds them once and
            // a paused dialog ignores taps.
            btnSend.Click += btnSend_Click;
            btnCancel.Click += btnCancel_Click;
        }

        public override void OnPause()
        {
            base.OnPause();
            btnSend.Click -= btnSend_Click;
            btnCancel.Click -= btnCancel_Click;
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        async void btnSend_Click(object sender, EventArgs e)
        {
            await SendAsync();
        }

        /// <summary>
        /// A blank text is not sent; on failure the dialog stays open with the text.
        /// </summary>
        async Task SendAsync()
        {
            if (string.IsNullOrWhiteSpace(etMessage.Text))
            {
                ToastHelper.ShowWarning(Activity, GetString(Resource.String.email_empty));
                return;
            }

            // The activity is kept before the await because after Dismiss the fragment is
            // detached, and its Activity property no longer gives the context the toast needs.
            var activity = Activity;
            // Disabling the button stops a second tap from posting the same message again while
            // the request runs.
            btnSend.Enabled = false;
            try
            {
                using (var client = new ApiClient(new ConnectivityHelper(activity)))
                {
                    // Surrounding whitespace is trimmed from the text that is sent.
                    await client.PostAsync(URL_EMAIL, new EmailViewModel { UserID = userID, Message = etMessage.Text.Trim() }, true);
                }
                Dismiss();
                Toast.MakeText(activity, activity.GetString(Resource.String.email_sent), ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(activity, ex);
                btnSend.Enabled = true;
            }
        }
    }
}
