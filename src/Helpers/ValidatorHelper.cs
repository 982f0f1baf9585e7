using System;
using System.Text.RegularExpressions;

namespace Conference.Helpers
{
    /// <summary>
    /// Checks of typed e-mail addresses and web addresses; surrounding blanks are ignored.
    /// </summary>
    public static class ValidatorHelper
    {
        // The form of Android's Patterns.EMAIL_ADDRESS.
        static readonly Regex email = new Regex(@"^[a-zA-Z0-9+._%\-]{1,256}@[a-zA-Z0-9][a-zA-Z0-9\-]{0,64}(\.[a-zA-Z0-9][a-zA-Z0-9\-]{0,25})+$");

        public static bool IsValidEmail(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && email.IsMatch(text.Trim());
        }

        /// <summary>
        /// An http or https address with a dotted host; without a scheme, http is assumed.
        /// </summary>
        public static bool IsValidUrl(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            var url = text.Trim();
            if (!url.Contains("://"))
            {
                url = "http://" + url;
            }
            return !url.Contains(" ")
                && Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && uri.Host.Contains(".");
        }
    }
}
