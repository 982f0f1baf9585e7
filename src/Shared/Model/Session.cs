using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    /// <summary>
    /// A block of presentations, optionally in a stream.
    /// </summary>
    public class Session : BaseEntity
    {
        public int SessionID { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Hex colour, for example #FF8800.
        /// </summary>
        public string Color { get; set; }

        public int RecordOrder { get; set; }

        public int? StreamID { get; set; }
    }
}
