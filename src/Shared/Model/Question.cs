/*
 * Entity for an audience question on a presentation with like count and flags for anonymous, liked
 * and published.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class Question : BaseEntity
    {
        public int QuestionID { get; set; }

        public string Content { get; set; }

        public int LikesCount { get; set; }

        public int PresentationID { get; set; }

        public bool IsAnonymous { get; set; }

        public bool IsLiked { get; set; }

        public bool IsPublished { get; set; }
    }
}
