/*
 * Describes a free time slot between two dates and formats its times, day label and length for
 * display.
 */
using System;

namespace Conference.Shared.ViewModel
{
    public class FreeTimeViewModel
    {
        public DateTime DateFrom { get; set; }
        
        public DateTime DateTo { get; set; }

        public override string ToString()
        {
            var from = DateFrom.ToString("t").ToLower();
            var to = DateTo.ToString("t").ToLower();
            var timespan = DateTo - DateFrom;

            // Hours is the hours part of the span, not the total, so a 25-hour slot shows 01; for
            // 9:00 to 10:30 the bracket reads (01:30).
            return String.Format("{0} - {1} ({2:00}:{3:00})", from, to, timespan.Hours, timespan.Minutes);
        }

        public string DateFormatted
        {
            get
            {
                var today = DateTime.Today;
                var tomorrow = DateTime.Today.AddDays(1);

                // Only the start date is compared, so a slot starting today shows Today even if it
                // ends tomorrow.
                if (this.DateFrom.Date == today)
                    return "Today";
                if (this.DateFrom.Date == tomorrow)
                    return "Tommorow";
                else
                    return this.DateFrom.ToShortDateString();
            }
        }

        public string Duration 
        {
            get
            {
                var timespan = DateTo - DateFrom;

                // A span of 1h30 gives "1 hours 30 minutes" and 2h0 gives "2 hours"; a span under
                // one minute gives an empty string, and whole days are dropped as in ToString.
                if (timespan.Hours > 0 && timespan.Minutes > 0)
                    return String.Format("{0} hours {1} minutes", timespan.Hours, timespan.Minutes);
                else if (timespan.Hours > 0)
                    return String.Format("{0} hours", timespan.Hours);
                else if (timespan.Minutes > 0)
                    return String.Format("{0} minutes", timespan.Minutes);
                else
                    return string.Empty;

            }
        }   
    }
}
