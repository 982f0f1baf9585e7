/*
 * Base address of the conference API, built on ApiClient.ApiUrl.
 */
using Conference.Shared.Helpers;

namespace Conference.Shared.Infrastructure
{
    public static class AppConstants
    {
        public const string ConferenceEndpoint = ApiClient.ApiUrl + "/api/conference/";
    }
}
