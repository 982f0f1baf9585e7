using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Conference
{
    /// <summary>
    /// Epoch-second conversions and display formats. A DateTime converted to or from Unix time
    /// keeps its wall clock (it is read as UTC); utc marks the result's kind as UTC.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static DateTime FromUnixToDateTime(this long unix, bool utc = false)
        {
            var date = DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime;
            return utc ? date : DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
        }

        public static DateTime FromUnixToLocalTime(this long unix)
        {
            return FromUnixToDateTime(unix, true).ToLocalTime();
        }

        public static long FromDateTimeToUnixTime(this DateTime date, bool utc = false)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Utc)).ToUnixTimeSeconds();
        }

        /// <summary>
        /// The Unix time of a device-local wall clock.
        /// </summary>
        public static long FromLocalTimeToUnixTime(this DateTime date, bool utc = false)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Local)).ToUnixTimeSeconds();
        }

        /// <summary>
        /// For example 9:05 AM.
        /// </summary>
        public static string ToShortUsTimeFormat(this DateTime date)
        {
            return date.ToString("h:mm tt", CultureInfo.GetCultureInfo("en-US"));
        }

        public static string ToShortTimeFormat(this DateTime date)
        {
            return date.ToString("HH:mm");
        }

        public static string ToShortDateFormat(this DateTime date)
        {
            return date.ToString("d");
        }

        /// <summary>
        /// Runs the task without awaiting it; a failure is logged instead of lost.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => Console.Error.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
