/*
 * Fetches a presentation's questions sorted by likes, posts new questions, and toggles the user's
 * like on a question. Every call returns quietly when offline and otherwise opens an ApiClient
 * that is disposed when the call ends. ChangeLikeAsync updates the passed Question in place, so
 * the caller sees the new like state without fetching again.
 */
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class QuestionService
    {
        public QuestionRepository QuestionRepo { get; set; }


        public const string TAG = "coQuestionService";

        public const string URL_QUESTION = AppConstants.ConferenceEndpoint + "question";

        IConnectivity connectivityManager;

        public QuestionService(IConnectivity connectivityManager) : this(connectivityManager, new QuestionRepository())
        {

        }

        public QuestionService(IConnectivity connectivityManager, QuestionRepository questionRepo)
        {
            this.connectivityManager = connectivityManager;
            QuestionRepo = questionRepo;

        }


        /// <summary>
        /// Returns null rather than an empty list when offline, so callers must tell "no
        /// connection" apart from "no questions".
        /// </summary>
        public async Task<List<Question>> GetQuestionsAsync(int presentationId)
        {
            if (!connectivityManager.IsConnected)
            {
                return null;
            }
            using (var client = new ApiClient(connectivityManager))
            {
                var questions = await client.GetAsync<List<Question>>(URL_QUESTION + "?presentationID=" + presentationId.ToString(), requiresUserAuth: true, forceRefresh: true);

                return GetQuestionsOrdered(questions);
            }

        }

        /// <summary>
        /// Sorts by LikesCount, highest first: counts 2, 7, 0 come back as 7, 2, 0. Equal counts
        /// keep their incoming order because OrderByDescending is stable. A null list throws
        /// ArgumentNullException.
        /// </summary>
        public List<Question> GetQuestionsOrdered(List<Question> questions)
        {
            return questions.OrderByDescending(x => x.LikesCount).ToList();
        }

        public async Task SendQuestionAsync(Question question)
        {
            if (!connectivityManager.IsConnected)
            {
                return;
            }
            using (var client = new ApiClient(connectivityManager))
            {
                await client.PostAsync(URL_QUESTION, question, true, true);  
            }
        }

        public async Task ChangeLikeAsync(Question question)
        {
            if (!connectivityManager.IsConnected)
            {
                return;
            }
            using (var client = new ApiClient(connectivityManager))
            {
                string url = AppConstants.ConferenceEndpoint + "question/" + question.QuestionID + "/like";
                // IsLiked picks the verb: DELETE removes a like and PUT adds one. The count and
                // flag change only after the request completes, so a request that throws leaves
                // them untouched. For example, IsLiked true with LikesCount 5 sends DELETE, then
                // the count becomes 4 and the flag false.
                if (question.IsLiked)
                {
                    await client.DeleteAsync(url, true);
                    question.LikesCount--;
                }
                else
                {
                    await client.PutAsync(url, question, true);
                    question.LikesCount++;
                }

                question.IsLiked = !question.IsLiked;


            }
        }
    }
}
