/*
 * Entity holding five answer strings and the ID of the feedback form they belong to.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class FeedbackResult : BaseEntity
    {
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }
        public string Answer5 { get; set; }
        public int FeedbackID { get; set; }
    }
}
