/*
 * Fetches a presentation's feedback form and posts the filled-in result, each time through a new
 * ApiClient that requires user auth. The format constants get the ID through string.Format; for
 * example, presentation 42 gives …/presentation/42/feedback. Non-success responses surface as
 * HttpRequestException from ApiClient.
 */
using System.Threading.Tasks;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Conference.Shared.ViewModel;

namespace Conference.Shared.Services
{
    public class FeedbackService
    {
        public const string TAG = @"coFeedbackService";
        public const string URL_FEEDBACK_FORMAT = ApiClient.ApiUrl + "/api/conference/presentation/{0}/feedback";
        public const string URL_FEEDBACK_RESULT_FORMAT = ApiClient.ApiUrl + "/api/conference/feedback/{0}/result";

        private IConnectivity connectivityManager;

        public FeedbackService(IConnectivity connectivityManager)
        {
            this.connectivityManager = connectivityManager;
        }

        /// <summary>
        /// The feedback form of a presentation; null when offline or when it has none.
        /// </summary>
        public async Task<Feedback> GetFeedbackAsync(int presentationId)
        {
            // Offline gives null here without a request, while SendAsync relies on ApiClient's own
            // connectivity check.
            if (!connectivityManager.IsConnected)
            {
                return null;
            }

            using (var client = new ApiClient(connectivityManager))
            {
                return await client.GetAsync<Feedback>(string.Format(URL_FEEDBACK_FORMAT, presentationId), true, false);
            }
        }

        public async Task SendAsync(int feedbackID, FeedbackResultViewModel result)
        {
            using (var client = new ApiClient(connectivityManager))
            {
                result.FeedbackID = feedbackID;
                // The result carries the same feedback ID as the URL and is sent gzip-compressed.
                await client.PostAsync(string.Format(URL_FEEDBACK_RESULT_FORMAT, feedbackID), result, true, true);
            }
        }
    }
}
