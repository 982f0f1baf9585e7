/*
 * Holds one message for display: text, type, data, recipient status, sender and send flags. The
 * date is kept both as a nullable DateTime and as a Unix number, and the two are set
 * independently.
 */
using System;
using Conference.Shared.Model;

namespace Conference.Shared.ViewModel
{
    public class MessageViewModel
    {
        public int ID { get; set; }

        public int MessageID { get; set; }

        public string Text { get; set; }

        public MessageType MessageType { get; set; }

        public string Data { get; set; }

        public RecipientStatus Status { get; set; }

        public bool IsMyMessage { get; set; }

        public DateTime? Date { get; set; }

        public long DateUnix { get; set; }

        public string Sender { get; set; }

        public int UserID { get; set; }

        public bool WasSeen { get; set; }

        public bool WasSent { get; set; }

        public bool HasSendFailed { get; set; }
       
        public string PictureLocalPath { get; set; }  
    }
}
