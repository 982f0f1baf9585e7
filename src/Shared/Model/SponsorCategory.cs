/*
 * A sponsor grouping with a title, colour and list position; SponsorSponsorCategory rows tie
 * sponsors to it, and Status marks deleted ones.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class SponsorCategory : BaseEntity
    {
        public int SponsorCategoryID { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Hex colour, for example #FF8800.
        /// </summary>
        public string Color { get; set; }

        public int RecordOrder { get; set; }

        public RecordStatus Status { get; set; }
    }
}
