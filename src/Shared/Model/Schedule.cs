using System;
using System.Collections.Generic;
using Conference.Shared.Helpers;
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;

namespace Conference.Shared.Model
{
    /// <summary>
    /// An entry of the user's own schedule: a booked presentation, or a meeting with its own
    /// times (epoch seconds, shown in TimeZoneIANA).
    /// </summary>
    public class Schedule : BaseEntity
    {
        /// <summary>
        /// Reminder choices in minutes before the start; -1 is no reminder.
        /// </summary>
        public static List<int> Reminders => new List<int> { -1, 5, 10, 15, 30, 60 };

        public static string GetReminderText(int value)
        {
            return value < 0 ? "No reminder" : $"{value} minutes before";
        }

        public int ScheduleID { get; set; }

        public int? PresentationID { get; set; }

        public int? DelegateID { get; set; }

        public long? DateFromUnix { get; set; }

        public long? DateToUnix { get; set; }

        [JsonIgnore]
        public string TimeZoneIANA { get; set; }

        [JsonIgnore]
        public DateTime? DateFromEventLocal => DateFromUnix.HasValue ? TimeZoneHelper.ConvertToTimeZone(DateFromUnix.Value, TimeZoneIANA) : (DateTime?)null;

        [JsonIgnore]
        public DateTime? DateToEventLocal => DateToUnix.HasValue ? TimeZoneHelper.ConvertToTimeZone(DateToUnix.Value, TimeZoneIANA) : (DateTime?)null;

        public string Location { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Minutes before the start; null for none.
        /// </summary>
        public int? Reminder { get; set; }

        /// <summary>
        /// The other delegate's schedule entry this meeting was accepted from.
        /// </summary>
        public int? SourceScheduleID { get; set; }

        public RecordStatus Status { get; set; }
    }
}
