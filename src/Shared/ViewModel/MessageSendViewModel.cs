using System.Collections.Generic;

namespace Conference.Shared.ViewModel
{
    /// <summary>
    /// Outgoing message. LocalMessageID ties it to the device copy, and MessageID is the server ID.
    /// </summary>
    public class MessageSendViewModel
    {
        public int LocalMessageID { get; set; }

        /// <summary>
        /// ID of message.
        /// </summary>
        public int MessageID { get; set; }

        /// <summary>
        /// Message title.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// ID of parent message.
        /// </summary>
        public int? ParentMessageID { get; set; }

        /// <summary>
        /// ID of original message.
        /// </summary>
        public int? OriginalMessageID { get; set; }

        /// <summary>
        /// Message date.
        /// </summary>
        public long DateUnix { get; set; }

        /// <summary>
        /// List of IDs of recipients of this message.
        /// </summary>
        public List<int> RecipientIDs { get; set; }
    }
}
