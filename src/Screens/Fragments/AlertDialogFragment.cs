/*
 * Shows a message in a title-less dialog with a confirm and a cancel button, and reports which one
 * was tapped through the OnPositive and OnNegative events. NewInstance packs the message, the
 * destructive flag and any non-blank button labels into the fragment's arguments. OnCreate reads
 * them back into fields, and OnCreateView writes them onto the inflated layout. Click handlers are
 * attached only between OnResume and OnPause, and each button dismisses the dialog before raising
 * its event.
 */
using System;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Conference.Screens.Fragments
{
    public class AlertDialogFragment : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Subscribers live only on this instance and are not stored in the arguments, so a
        /// fragment the system rebuilds from its arguments starts with none.
        /// </summary>
        public event AlertDialogPositiveEventHandler OnPositive;

        public event AlertDialogNegativeEventHandler OnNegative;

        /// <summary>
        /// Keys under which NewInstance stores the dialog settings and OnCreate reads them back.
        /// </summary>
        private const string MESSAGE = "Message";
        private const string DESTRUCTIVE = "Destrucitve";
        private const string BUTTON_OK = "ButtonOK";
        private const string BUTTON_CANCEL = "ButtonCancel";

        private string message = string.Empty;
        private string button_ok = string.Empty;
        private string button_cancel = string.Empty;
        private bool isDestructive;

        Button btnOK;
        Button btnCancel;

        /// <summary>
        /// Settings go into Arguments rather than fields so the system can hand them back when it
        /// recreates the fragment. Blank labels such as null, "" or "  " are left out, so OnCreate
        /// falls back to the resource defaults.
        /// </summary>
        public static AlertDialogFragment NewInstance(string message, string btnOk = null, string btnCancel = null, bool isDestructive = false)
        {
            var args = new Bundle();
            args.PutString(MESSAGE, message);
            args.PutBoolean(DESTRUCTIVE, isDestructive);

            if (!string.IsNullOrWhiteSpace(btnOk))
            {
                args.PutString(BUTTON_OK, btnOk);
            }

            if (!string.IsNullOrWhiteSpace(btnCancel))
            {
                args.PutString(BUTTON_CANCEL, btnCancel);
            }
            return new AlertDialogFragment() { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without arguments every field keeps its empty default, so the message and both
            // buttons show empty text.
            if (Arguments != null)
            {
                message = Arguments.GetString(MESSAGE, string.Empty);
                isDestructive = Arguments.GetBoolean(DESTRUCTIVE, false);
                // The second argument is returned when the key is absent, so
                // NewInstance("Delete?") yields the resource's OK and Cancel labels.
                button_ok = Arguments.GetString(BUTTON_OK, GetString(Resource.String.Alert_Dialog_BtnOk));
                button_cancel = Arguments.GetString(BUTTON_CANCEL, GetString(Resource.String.Alert_Dialog_BtnCancel));
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // Window features must be requested before content is added to the dialog, which is
            // why the title is removed here and not in OnCreateView.
            dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            return dialog;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AlertDialog, container, false);

            btnOK = view.FindViewById<Button>(Resource.Id.alert_dialog_btn_ok);
            btnCancel = view.FindViewById<Button>(Resource.Id.alert_dialog_btn_cancel);
            var dialog_message = view.FindViewById<TextView>(Resource.Id.alert_dialog_msg);
            dialog_message.Text = message;
            btnOK.Text = button_ok;
            btnCancel.Text = button_cancel;
            // Only the confirm button is recoloured; the cancel button keeps the layout's styling.
            if (isDestructive)
            {
                btnOK.SetTextColor(Resources.GetColor(Resource.Color.dark_red));
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Subscribing here and unsubscribing in OnPause keeps exactly one handler per button
            // while resumed, so repeated pause/resume cycles don't stack handlers.
            btnOK.Click += btnOK_Click;
            btnCancel.Click += btnCancel_Click;
        }

        public override void OnPause()
        {
            base.OnPause();

            btnOK.Click -= btnOK_Click;
            btnCancel.Click -= btnCancel_Click;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The dialog is already closing by the time subscribers run.
            Dialog.Dismiss();
            if (OnPositive != null)
                OnPositive();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Dialog.Dismiss();
            if (OnNegative != null)
                OnNegative();
        }

        public delegate void AlertDialogPositiveEventHandler();

        public delegate void AlertDialogNegativeEventHandler();
    }
}
