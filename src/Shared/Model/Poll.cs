/*
 * Entity for a poll of a given type tied to a presentation, with a voted flag and its answer
 * items.
 */
using System.Collections.Generic;
using Conference.Shared.Infrastructure;
using SQLite.Net.Attributes;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{
    public class Poll : BaseEntity
    {
        public int PollID { get; set; }

        public string Title { get; set; }

        public PollType Type { get; set; }

        public int PresentationID { get; set; }

        public bool IsVoted { get; set; }

        /// <summary>
        /// Not a database column; the items must be loaded and attached separately.
        /// </summary>
        [Ignore]
        public List<PollItem> PollItems { get; set; }
    }
}
