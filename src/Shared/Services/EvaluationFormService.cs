/*
 * Fetches the evaluation form from the conference API and posts answers to it. Each call uses a
 * fresh ApiClient that is disposed when the call ends. Loading logs and swallows failures, while
 * sending lets them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Conference.Shared.Model;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class EvaluationFormService
    {
        public const string URL = "https://api.backend.example//api/conference/evaluationform";

        /// <summary>
        /// Passed to each ApiClient this service creates.
        /// </summary>
        private IConnectivity connectivityManager;

        public EvaluationFormService(IConnectivity connectivityManager)
        {
            this.connectivityManager = connectivityManager;
        }

        /// <summary>
        /// Loads evaluation form from api. If form is not available it returns null.
        /// </summary>
        public async Task<EvaluationForm> GetEvaluationFormAsync()
        {
            try
            {
                using (var client = new ApiClient(connectivityManager))
                {
                    // The endpoint returns a list; only its first form is used, and any others are
                    // ignored.
                    var result = await client.GetAsync<List<EvaluationForm>>(URL, true, false);

                    if (result == null || result.Count == 0)
                        return null;
                    else
                        return result[0];
                }
            }
            catch (Exception e)
            {
                // Any exception thrown while loading is logged and turned into null, so callers
                // cannot tell an error from a missing form.
                LogService.Error(this, e);
                return null;
            }
        }

        /// <summary>
        /// Posts result of evaluation form.
        /// </summary>
        /// <param name="evaluationFormId">Id of evaluation form.</param>
        /// <param name="results">Form results.</param>
        public async Task SendResultAsync(int evaluationFormId, List<EvaluationFormResult> results)
        {
            using (var client = new ApiClient(connectivityManager))
            {
                // For form id 5 this gives URL followed by "/5/result".
                var url = string.Format("{0}/{1}/result", URL, evaluationFormId);
                // There is no catch here, so a failed post throws to the caller.
                await client.PostAsync(url, results, true, true);
            }
        }
    }
}
