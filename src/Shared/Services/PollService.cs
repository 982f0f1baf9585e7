/*
 * Fetches a presentation's poll and posts votes over HTTP, doing nothing when the device reports
 * no connection. Each method formats an id into a constant URL template and opens a new ApiClient
 * that is disposed when the call ends. The repositories are only stored here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Conference.Shared.Repositories;
using Conference.Shared.Model;
using Conference.Shared.ViewModel;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class PollService
    {
        public const string TAG = @"coPollService";
        public const string URL_POLL_FORMAT = @"https://api.events-backend.example//api/conference/presentation/{0}/poll";
        public const string URL_POLL_VOTE_FORMAT = @"https://api.events-backend.example//api/conference/poll/{0}/vote";

        private IConnectivity connectivityManager;
        public PollRepository PollRepo { get; set; }
        public PollItemRepository PollItemRepo { get; set; }
        public PollResultRepository PollResultRepo { get; set; }

        /// <summary>
        /// Supplies a new instance of each repository, so callers need only a connectivity source.
        /// </summary>
        public PollService(IConnectivity connectivityManager) : this(connectivityManager, new PollRepository(), new PollItemRepository(), new PollResultRepository())
        {
        }

        public PollService(IConnectivity connectivityManager, PollRepository pollRepo, PollItemRepository pollItemRepo, PollResultRepository pollResultRepo)
        {
            this.connectivityManager = connectivityManager;
            PollRepo = pollRepo;
            PollItemRepo = pollItemRepo;
            PollResultRepo = pollResultRepo;
        }

        public async Task<Poll> GetPollAsync(int presentationId)
        {
            // When offline, callers get null rather than an exception.
            if (!connectivityManager.IsConnected)
            {
                return null;
            }

            using (var client = new ApiClient(connectivityManager))
            {
                // For example, presentationId 42 fills the placeholder to give a path ending in
                // /presentation/42/poll.
                var url = string.Format(URL_POLL_FORMAT, presentationId);
                return await client.GetAsync<Poll>(url, true, false);
            }
        }

        public async Task VoteAsync(int pollID, List<PollVoteViewModel> votes)
        {
            if (!connectivityManager.IsConnected)
            {
                // When offline, the votes are dropped without any error or retry.
                return;
            }

            using (var client = new ApiClient(connectivityManager))
            {
                var url = string.Format(URL_POLL_VOTE_FORMAT, pollID);
                await client.PostAsync<List<PollVoteViewModel>>(url, votes, true, true);
            }
        }
    }
}
