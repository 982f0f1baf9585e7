using System;

namespace Conference.Shared.Model
{
    /// <summary>
    /// Conversions between Unix time and the wall clock of an IANA time zone (the event's); a
    /// missing or unknown zone means the device's own.
    /// </summary>
    public static class TimeZoneHelper
    {
        static TimeZoneInfo Find(string timeZoneIANA)
        {
            try
            {
                return string.IsNullOrWhiteSpace(timeZoneIANA) ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(timeZoneIANA);
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.Local;
            }
        }

        public static DateTime ConvertToTimeZone(long unix, string timeZoneIANA)
        {
            var utc = DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime;
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(utc, Find(timeZoneIANA)), DateTimeKind.Unspecified);
        }

        /// <summary>
        /// The UTC time of a wall clock in the given zone.
        /// </summary>
        public static DateTime ConvertToUTC(DateTime date, string timeZoneIANA)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), Find(timeZoneIANA));
        }
    }
}
