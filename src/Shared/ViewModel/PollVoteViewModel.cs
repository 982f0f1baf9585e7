/*
 * Pairs a poll item ID with a content string, with no logic.
 */
namespace Conference.Shared.ViewModel
{
    public class PollVoteViewModel
    {
        public int PollItemID { get; set; }

        public string Content { get; set; }
    }
}
