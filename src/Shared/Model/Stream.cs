using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    /// <summary>
    /// A parallel track of the agenda.
    /// </summary>
    public class Stream : BaseEntity
    {
        public int StreamID { get; set; }

        public string Title { get; set; }

        public string Color { get; set; }

        public int RecordOrder { get; set; }
    }
}
