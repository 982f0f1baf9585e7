using Conference.Shared.Infrastructure;
using Newtonsoft.Json;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{
    /// <summary>
    /// Delivery state of a message for one user.
    /// </summary>
    public class Recipient : BaseEntity
    {
        public int OriginalMessageID { get; set; }

        public RecipientStatus Status { get; set; }

        public int UserID { get; set; }

        public int MessageID { get; set; }

        /// <summary>
        /// Server always returns the MessageID. Ony client decides to store LocalMessageID if send fails.
        /// </summary>
        [JsonIgnore]
        public int LocalMessageID { get; set; }
    }
}
