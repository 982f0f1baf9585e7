/*
 * Every opener ends in OpenWebsite, which skips blank input, adds a scheme to a bare address and
 * starts a view intent. Calls and e-mails build tel: and mailto: uris instead. Blank input is
 * ignored throughout, so callers may pass missing contact data.
 */
using Android.Content;

namespace Conference.Helpers
{
    /// <summary>
    /// Hands a profile, web page, call or e-mail over to the app that shows it. A profile opens
    /// its app link when there is one, otherwise its web address.
    /// </summary>
    public static class SocialHelper
    {
        public static void OpenWebsite(Context context, string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;
            if (!url.Contains("://"))
                url = "http://" + url;
            context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

        public static void OpenTwitter(Context context, string url, string uri) => OpenProfile(context, url, uri);

        public static void OpenLinkedin(Context context, string url, string uri) => OpenProfile(context, url, uri);

        public static void OpenFacebook(Context context, string url, string uri) => OpenProfile(context, url, uri);

        public static void OpenXing(Context context, string url, string uri = null) => OpenProfile(context, url, uri);

        public static void OpenGooglePlus(Context context, string url) => OpenWebsite(context, url);

        static void OpenProfile(Context context, string url, string uri)
        {
            OpenWebsite(context, string.IsNullOrWhiteSpace(uri) ? url : uri);
        }

        public static void MakeCall(Context context, string number)
        {
            // Spaces are dropped, so "+44 20 1234" becomes "+44201234". ActionDial only fills in
            // the dialer and places no call.
            if (!string.IsNullOrWhiteSpace(number))
                context.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number.Replace(" ", ""))));
        }

        public static void SendEmail(Context context, string email)
        {
            if (!string.IsNullOrWhiteSpace(email))
                context.StartActivity(new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + email)));
        }
    }
}
