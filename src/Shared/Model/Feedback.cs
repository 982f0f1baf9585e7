/*
 * Entity for a presentation's feedback form with a title, five fixed question texts and a
 * submitted flag.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class Feedback : BaseEntity
    {
        public int FeedbackID { get; set; }
        public string Title { get; set; }
        public string Question1 { get; set; }
        public string Question2 { get; set; }
        public string Question3 { get; set; }
        public string Question4 { get; set; }
        public string Question5 { get; set; }
        public bool IsSubmitted { get; set; }
        public int PresentationID { get; set; }
    }
}
