/*
 * Signs users in and out against an OAuth2 token endpoint and keeps the resulting tokens in a
 * local repository. LoginAsync exchanges credentials for tokens and replaces whatever was stored.
 * IsAuthAsync and GetAuthDataAsync read that store, and RefreshAccessTokenAsync uses the stored
 * refresh token to renew the access token. LogoutAsync can notify the server through UserService,
 * then LogoutOnDeviceAsync wipes the picture folder, the token table and the database. The
 * connectivity manager's IsDoingNetworkActivity flag is raised around each token request.
 */
using Conference.Client;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class AuthService
    {
        public const string TAG = "coAuthService";

        private IConnectivity connectivityManager;
        private AuthRepository AuthRepo;

        public AuthService(IConnectivity connectivityManager) : this(connectivityManager, new AuthRepository())
        {
        }

        /// <summary>
        /// Constructor to use when we want to use our fake repository
        /// </summary>
        /// <param name="connectivityManager"></param>
        /// <param name="authRepo"></param>
        public AuthService(IConnectivity connectivityManager, AuthRepository authRepo)
        {
            this.connectivityManager = connectivityManager;
            AuthRepo = authRepo;
        }


        /// <summary>
        /// This initializer runs when the service is constructed, so a later change to
        /// VersionTracking.ServerUrl is not seen by an existing instance.
        /// </summary>
        private string URL_RESEND_PASSWORD = $"https://{VersionTracking.ServerUrl}/api/conference/profile/forgottenPassword";

        public async Task<bool> LoginAsync(string eventCode, string user, string password)
        {
            // We retrieve the token from the server
            var client = new OAuth2Client(new Uri($"https://{VersionTracking.ServerUrl}/token"), "YOUR_CLIENT_ID", clientAuthenticationStyle: OAuth2Client.ClientAuthenticationStyle.PostValues);
            // The server account name joins user and event code, so user "u1" with event code "EV"
            // signs in as "u1_EV".
            var username = $"{user}_{eventCode}";

            connectivityManager.IsDoingNetworkActivity = true;
            var response = await client.RequestResourceOwnerPasswordAsync(username, password);
            connectivityManager.IsDoingNetworkActivity = false;

            // The table is cleared before the response is checked, so a rejected or failed login
            // also drops any tokens stored earlier.
            await AuthRepo.ClearTableAsync();

            if (response.IsHttpError)
            {
                // An HTTP error throws, while a non-error response without an access token falls
                // through to return false.
                throw new Exception("Server error");
            }

            if (!string.IsNullOrEmpty(response.AccessToken))
            {
                await AuthRepo.InsertAsync(new Auth
                {
                    AccessToken = response.AccessToken,
                    RefreshToken = response.RefreshToken
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the stored auth data, the local pictures and the database
        /// </summary>
        /// <returns></returns>
        public async Task LogoutOnDeviceAsync()
        {
            // Two separate try blocks let a failure while clearing pictures still be followed by
            // clearing the tokens and database, and every exception is swallowed.
            try
            {
                var fileService = new FileService(connectivityManager);

                fileService.ClearDirectory(FileService.PictureFolder);
            }
            catch { }

            try
            {
                await AuthRepo.ClearTableAsync();

                await Database.ClearDatabaseAsync();
            }
            catch { }
        }

        /// <summary>
        /// Complete logout (server, local, images and dbs)
        /// </summary>
        /// <param name="onlyOnDevice">true if we want only an onDevice logout</param>
        /// <returns></returns>
        public async Task LogoutAsync(bool onlyOnDevice = false)
        {
            // The connectivity check runs even when onlyOnDevice is true, so an on-device logout
            // through this method still needs a connection, unlike calling LogoutOnDeviceAsync
            // directly.
            if (!connectivityManager.IsConnected) throw new NoInternetException();

            if (!onlyOnDevice)
            {
                var userService = new UserService(connectivityManager);
                await userService.LogoutAsync();
            }

            await LogoutOnDeviceAsync();
        }

        /// <summary>
        /// Check if SOME user is logged in
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsAuthAsync()
        {
            var authItems = await AuthRepo.GetItemsAsync();
            // Any stored row counts as logged in, and the token itself is not checked for
            // validity.
            if (authItems.Count() > 0)
                return true;
            else
                return false;
        }

        public async Task<Auth> GetAuthDataAsync()
        {
            var authItems = await AuthRepo.GetItemsAsync();
            // Returns null when nothing is stored; because LoginAsync clears the table before
            // inserting, at most one row is expected.
            return authItems.FirstOrDefault();
        }

        public async Task<Auth> RefreshAccessTokenAsync()
        {
            var authData = await GetAuthDataAsync();
            if (authData == null) return null;

            var client = new OAuth2Client(new Uri($"https://{VersionTracking.ServerUrl}/token"), "YOUR_CLIENT_ID", clientAuthenticationStyle: OAuth2Client.ClientAuthenticationStyle.PostValues);

            connectivityManager.IsDoingNetworkActivity = true;
            var response = await client.RequestRefreshTokenAsync(authData.RefreshToken);
            connectivityManager.IsDoingNetworkActivity = false;

            // An HTTP error returns null but leaves the stored tokens in place; only a non-error
            // reply without an access token leads to logout.
            if (response.IsHttpError) return null;

            if (!string.IsNullOrEmpty(response.AccessToken))
            {
                // Only the access token is replaced, and the stored refresh token is kept for the
                // next refresh.
                authData.AccessToken = response.AccessToken;
                await AuthRepo.SaveAsync(authData);
                return authData;
            }
            else
            {
                // Skips the server call, but LogoutAsync still throws NoInternetException when the
                // device is offline.
                await LogoutAsync(true);
                return null;
            }
        }

        public async Task ResendNewPasswordAsync(string code, string email)
        {
            using (var client = new ApiClient(connectivityManager))
            {
                // Make the POST request with our data
                ResendNewPasswordViewModel data = new ResendNewPasswordViewModel
                {
                    Code = code,
                    Email = email,
                };
                await client.PostAsync(URL_RESEND_PASSWORD, data, false, true);
            }
        }
    }
}
