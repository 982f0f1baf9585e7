/*
 * Holds one schedule entry with its time range, labels, meeting flag and optional presentation,
 * and formats its times for display.
 */
using System;

namespace Conference.Shared.ViewModel
{
    public class ScheduleViewModel
    {
        public int ID { get; set; }

        public int ScheduleID { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string Location { get; set; }

        public string Color { get; set; }

        public bool IsMeeting { get; set; }

        public int? PresentationID { get; set; }

        public int EventDay { get; set; }

        public string Speaker { get; set; }

        public override string ToString()
        {
            // List controls that call ToString show the title.
            return Title;
        }

        public string FromFormatted { get { return DateFrom.ToShortUsTimeFormat(); } }

        public string ToFormatted { get { return DateTo.ToShortUsTimeFormat(); } }

        /// <summary>
        /// Joins the two times, each formatted by ToShortUsTimeFormat, with " - " between them.
        /// </summary>
        public string TimeFormatted {  get { return string.Format("{0} - {1}", FromFormatted, ToFormatted); }  }
    }
}
