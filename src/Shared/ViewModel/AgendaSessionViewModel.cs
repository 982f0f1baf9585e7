/*
 * Holds one agenda row for a session: its times, titles, stream and presentation IDs, with start
 * and end also formatted through ToShortUsTimeFormat.
 */
using System;
using System.Collections.Generic;

namespace Conference.Shared.ViewModel
{
    public class AgendaSessionViewModel
    {
        public AgendaSessionViewModel()
        {
            // Starts empty so IDs can be added without a null check.
            Presentations = new List<int>();
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string StartFormatted { get { return Start.ToShortUsTimeFormat(); } }

        public string EndFormatted { get { return End.ToShortUsTimeFormat(); } }

        public string SponsorTitle { get; set; }

        public int SessionID { get; set; }

        public string SessionTitle { get; set; }

        public string SessionColor { get; set; }

        public int? StreamID { get; set; }

        public string StreamTitle { get; set; }

        public bool IsFirstFromStream { get; set; }

        public List<int> Presentations { get; set; }

        /// <summary>
        /// List controls that call ToString show the session title.
        /// </summary>
        public override string ToString()
        {
            return SessionTitle;
        }
    }
}
