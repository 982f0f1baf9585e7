/*
 * Entity for a titled, coloured delegate group that may nest under a parent group by ID and
 * carries a sort order.
 */
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Conference.Shared.Model
{
    public class DelegateGroup : BaseEntity
    {
        [Indexed]
        public int DelegateGroupID { get; set; }

        public string Title { get; set; }

        public string Color { get; set; }

        /// <summary>
        /// Null means the group has no parent.
        /// </summary>
        public int? ParentDelegateGroupID { get; set; }

        public int RecordOrder { get; set; }
    }
}
