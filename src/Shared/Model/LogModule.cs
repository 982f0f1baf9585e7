/*
 * Entity recording that a user opened a module at an epoch time, with an optional record ID and
 * its record type.
 */
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{
    public class LogModule : BaseEntity
    {
        public long DateUnix { get; set; }
        public int UserID { get; set; }
        public ModuleType Module { get; set; }
        public int? RecordID { get; set; }
        public RecordType RecordType { get; set; }
    }
}
