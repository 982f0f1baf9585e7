/*
 * Entity for one option of a poll, with its content, sort order and owning poll ID.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class PollItem : BaseEntity
    {
        public int PollItemID { get; set; }

        public string Content { get; set; }

        public int RecorOrder { get; set; }

        public int PollID { get; set; }
    }
}
