/*
 * Answers IConnectivity from Android's ConnectivityManager, looking it up on every read of
 * IsConnected so the answer follows network changes.
 */
using Android.Content;
using Android.Net;
using Conference.Shared.Services;

namespace Conference.Helpers
{
    /// <summary>
    /// The device's network state, for the app's services.
    /// </summary>
    public class ConnectivityHelper : IConnectivity
    {
        readonly Context context;

        public ConnectivityHelper(Context context)
        {
            this.context = context;
        }

        public bool IsConnected
        {
            get
            {
                var manager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
                // False when there is no active network.
                return manager.ActiveNetworkInfo?.IsConnected == true;
            }
        }

        /// <summary>
        /// Only stored here; this class never sets it.
        /// </summary>
        public bool IsDoingNetworkActivity { get; set; }
    }
}
