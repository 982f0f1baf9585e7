/*
 * Summarizes one conversation for a list, with a short time label for its last message.
 */
using System;
using Conference.Shared.Model;

namespace Conference.Shared.ViewModel
{
    public class ConversationListViewModel
    {
        public int OriginalMessageID { get; set; }

        public bool IsAlert { get; set; }

        public string Title { get; set; }

        public Message LastMessage { get; set; }

        public string PictureLocalPath { get; set; }

        /// <summary>
        /// Counts whole calendar days, not elapsed hours. A message sent at 23:50 yesterday and
        /// read at 00:10 gives 1 and a lowercased three-letter weekday such as "mon". A count of 0
        /// gives the lowercased short time, and over 7 gives the short date. LastMessage must be
        /// set.
        /// </summary>
        public string GetTime()
        {
            var days = (int)(DateTime.Now.Date - LastMessage.Date.Date).TotalDays;

            if (days == 0)
                return LastMessage.Date.ToShortTimeString().ToLower();
            else if (days <= 7)
                return LastMessage.Date.DayOfWeek.ToString().Substring(0, 3).ToLower();
            else
                return LastMessage.Date.ToShortDateString();
        }
    }
}
