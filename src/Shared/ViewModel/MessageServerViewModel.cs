using System.Collections.Generic;
using Conference.Shared.Model;

namespace Conference.Shared.ViewModel
{
    /// <summary>
    /// One conversation as the server returns it, keyed by the message that started it.
    /// </summary>
    public class ConversationServerViewModel
    {
        /// <summary>
        /// Original message ID.
        /// </summary>
        public int OriginalMessageID { get; set; }

        public List<MessageServerViewModel> Messages { get; set; }
    }

    /// <summary>
    /// A server message. ParentMessageID and Recipients may be null, and DateUnix is seconds or
    /// milliseconds as the server sends it.
    /// </summary>
    public class MessageServerViewModel
    {
        /// <summary>
        /// ID of message.
        /// </summary>
        public int MessageID { get; set; }

        /// <summary>
        /// ID of parent message.
        /// </summary>
        public int? ParentMessageID { get; set; }

        /// <summary>
        /// Title of message.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Message text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Type of message: Generic, Access, Exhibitor categories, Notifications...
        /// </summary>
        public MessageType MessageType { get; set; }

        /// <summary>
        /// Custom data if available,
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Date of message creation.
        /// </summary>
        public long DateUnix { get; set; }

        /// <summary>
        /// ID of user who created this message.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// List of all recipients of this message.
        /// </summary>
        public List<RecipientServerViewModel> Recipients { get; set; }
    }

    /// <summary>
    /// Delivery state of one message for one recipient. UserID is an int, so a recipient that is
    /// not a delegate carries 0 rather than an empty value.
    /// </summary>
    public class RecipientServerViewModel
    {
        /// <summary>
        /// ID of recipient.
        /// </summary>
        public int RecipientID { get; set; }

        /// <summary>
        /// Name of recipient.
        /// </summary>
        public string RecipientName { get; set; }

        /// <summary>
        /// ID of delegate if this recipient is delegate. Empty otherwise. 
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// ID of message.
        /// </summary>
        public int OriginalMessageID { get; set; }

        /// <summary>
        /// Recipient status (Delivered, Read...).
        /// </summary>
        public RecipientStatus Status { get; set; }
    }

    /// <summary>
    /// Tells the server that one user's status for a message has changed.
    /// </summary>
    public class MessageServerStatusUpdateViewModel
    {
        /// <summary>
        /// User ID.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// Original message ID.
        /// </summary>
        public int MessageID { get; set; }

        /// <summary>
        /// New status.
        /// </summary>
        public RecipientStatus Status { get; set; }
    }
}
