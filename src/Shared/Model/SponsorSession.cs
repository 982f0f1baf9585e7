/*
 * Link entity joining a sponsor ID to a session ID.
 */
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;

namespace Conference.Shared.Model
{
    public class SponsorSession : BaseEntity
    {
        public int SponsorID { get; set; }
        public int SessionID { get; set; }
    }
}
