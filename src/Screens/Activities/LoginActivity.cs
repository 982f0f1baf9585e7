/*
 * Checks the three fields and connectivity, then signs in through AuthService and reports the
 * device through UserService. It marks the device signed in but not yet synced before handing over
 * to MainActivity, which starts the first sync on seeing that flag. The forgotten-password button
 * asks the server to send a new password for the given code and user. Both handlers show the
 * progress bar while waiting.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;

namespace Conference.Screens.Activities
{
    /// <summary>
    /// Sign-in with the event code, user name and password; also asks for a forgotten password.
    /// </summary>
    [Activity(Label = "@string/app_name")]
    public class LoginActivity : AppCompatActivity
    {
        EditText etEventCode;
        EditText etUser;
        EditText etPassword;
        Button btnLogin;
        Button btnForgottenPassword;
        ProgressBar progressBar;
        /// <summary>
        /// One helper is shared by the connectivity check and by every service this screen creates.
        /// </summary>
        ConnectivityHelper connectivityHelper;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_login);
            etEventCode = FindViewById<EditText>(Resource.Id.etEventCode);
            etUser = FindViewById<EditText>(Resource.Id.etUser);
            etPassword = FindViewById<EditText>(Resource.Id.etPassword);
            btnLogin = FindViewById<Button>(Resource.Id.btnLogin);
            btnForgottenPassword = FindViewById<Button>(Resource.Id.btnForgottenPassword);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            connectivityHelper = new ConnectivityHelper(this);

            btnLogin.Click += BtnLogin_Click;
            btnForgottenPassword.Click += BtnForgottenPassword_Click;
        }

        /// <summary>
        /// An async void event handler, so every exception is caught inside; one escaping would not
        /// reach any caller.
        /// </summary>
        async void BtnLogin_Click(object sender, EventArgs e)
        {
            var code = etEventCode.Text.Trim();
            var user = etUser.Text.Trim();
            // Only code and user are trimmed, so spaces typed in the password stay part of it.
            if (code.Length == 0 || user.Length == 0 || etPassword.Text.Length == 0)
            {
                ToastHelper.ShowError(this, GetString(Resource.String.error_login_empty));
                return;
            }
            if (!connectivityHelper.IsConnected)
            {
                ToastHelper.ShowError(this, GetString(Resource.String.error_no_internet));
                return;
            }

            SetBusy(true);
            try
            {
                // False means the server refused the credentials. The return still runs the
                // finally block, so the form is re-enabled.
                if (!await new AuthService(connectivityHelper).LoginAsync(code, user, etPassword.Text))
                {
                    ToastHelper.ShowError(this, GetString(Resource.String.error_login_refused));
                    return;
                }

                // The device is reported to the server, then the first sync runs behind the
                // main screen.
                await new UserService(connectivityHelper).LoginAsync(new LoginViewModel { SoftVersion = App.VersionName, HWType = Build.Model, Type = Shared.Model.DeviceTypeEnum.Android });
                // Synced is reset to false so that MainActivity runs the first sync instead of
                // showing stored data. Finish keeps Back from returning to sign-in.
                LoginHelper.SetLoggedIn(this, true);
                LoginHelper.SetSynced(this, false);
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(this, ex);
            }
            finally
            {
                SetBusy(false);
            }
        }

        async void BtnForgottenPassword_Click(object sender, EventArgs e)
        {
            // Only code and user are needed to ask for a new password.
            if (etEventCode.Text.Trim().Length == 0 || etUser.Text.Trim().Length == 0)
            {
                ToastHelper.ShowError(this, GetString(Resource.String.error_forgotten_empty));
                return;
            }

            SetBusy(true);
            try
            {
                await new AuthService(connectivityHelper).ResendNewPasswordAsync(etEventCode.Text.Trim(), etUser.Text.Trim());
                ToastHelper.ShowWarning(this, GetString(Resource.String.msg_password_sent));
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(this, ex);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Disabling sign-in while busy keeps a second tap from starting a second sign-in.
        /// </summary>
        void SetBusy(bool busy)
        {
            progressBar.Visibility = busy ? ViewStates.Visible : ViewStates.Gone;
            btnLogin.Enabled = !busy;
        }
    }
}
