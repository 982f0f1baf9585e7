using System;
using System.Globalization;

// In the namespace the adapters import (they use Conference.Shared.Helpers, not Conference.Helpers).
namespace Conference.Shared.Helpers
{
    /// <summary>
    /// Texts of dates and durations on the agenda, schedule and meeting screens, in the US style
    /// of the agenda's times.
    /// </summary>
    public static class DateHelper
    {
        private static readonly CultureInfo US = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// The day of an agenda row, for example "Tue, Jun 3"; "Day 2" for eventDay 1 when the
        /// date is not known.
        /// </summary>
        public static string FormatAgendaDay(DateTime date, int eventDay)
        {
            if (date == DateTime.MinValue)
                return string.Format("Day {0}", eventDay + 1);
            return date.ToString("ddd, MMM d", US);
        }

        /// <summary>
        /// A meeting's date with the zone its times are in, for example "Tuesday, June 3, 2025
        /// (Europe/Vienna)".
        /// </summary>
        public static string DateFormatted(DateTime date, string timezone)
        {
            var text = date.ToString("dddd, MMMM d, yyyy", US);
            return string.IsNullOrWhiteSpace(timezone) ? text : string.Format("{0} ({1})", text, timezone);
        }

        /// <summary>
        /// The time between two moments, for example "45 min", "1 h" or "1 h 30 min".
        /// </summary>
        public static string Duration(DateTime from, DateTime to)
        {
            var minutes = (int)Math.Max(0, Math.Round((to - from).TotalMinutes));
            if (minutes < 60)
                return string.Format("{0} min", minutes);
            return minutes % 60 == 0 ? string.Format("{0} h", minutes / 60) : string.Format("{0} h {1} min", minutes / 60, minutes % 60);
        }
    }
}
