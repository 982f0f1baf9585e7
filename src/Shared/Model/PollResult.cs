/*
 * Entity for a poll result carrying content and the chosen poll item ID.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class PollResult : BaseEntity
    {
        public int PollResultID { get; set; }

        public string Content { get; set; }

        public int PollItemID { get; set; }
    }
}
