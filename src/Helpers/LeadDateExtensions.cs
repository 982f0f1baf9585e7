using System;
using System.Globalization;

namespace Conference
{
    public static class LeadDateExtensions
    {
        /// <summary>
        /// When a lead was taken, for example "12 Mar 2026, 14:05".
        /// </summary>
        public static string FormatLeadDate(this DateTime date)
        {
            return date.ToString("d MMM yyyy, HH:mm", CultureInfo.GetCultureInfo("en-US"));
        }
    }
}
