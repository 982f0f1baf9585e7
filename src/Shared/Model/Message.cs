using System;
using System.Collections.Generic;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{
    /// <summary>
    /// Message stored on the device; rows of one conversation share OriginalMessageID.
    /// </summary>
    public class Message : BaseEntity
    {
        public int MessageID { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public MessageType MessageType { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Date when messages is placed to the server. Format = Epoch time (GMT/UCT)
        /// </summary>
        public long DateUnix { get; set; }

        /// <summary>
        /// Date in local time zone when message is stored on the device.
        /// </summary>
        public DateTime Date { get { return this.DateUnix.FromUnixToDateTime().ToLocalTime(); } }

        /// <summary>
        /// Points to some main message (whole conversation) where the report from backend comes
        /// </summary>
        [Indexed]
        public int OriginalMessageID { get; set; }

        /// <summary>
        /// ID of previous message when is send as reply
        /// </summary>
        public int? ParentMessageID { get; set; }

        /// <summary>
        /// Same as the recipient. ID of backend messages if contains (always negative) is stored in OriginalMessageID.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// Local read state only, never sent.
        /// </summary>
        [JsonIgnore] 
        public bool WasSeen { get; set; }

        [Ignore, JsonIgnore]
        public List<Recipient> Recipients { get; set; }

        /// <summary>
        /// Is true when the delegate sent the message but no response from the server was successful.
        /// </summary>
        [JsonIgnore]
        public bool HasSendFailed { get; set; }
    }
}
