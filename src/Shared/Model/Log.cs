/*
 * Log entry entity with an epoch timestamp, message, description, app and API versions, an
 * optional tag and a log type. IsError and DateFormatted are derived from these, and ToString uses
 * them.
 */
using System;
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{
    public class Log : BaseEntity
    {
        /// <summary>
        /// Epoch time
        /// </summary>
        public long DateUnix { get; set; }

        public string Message { get; set; }

        public string Description { get; set; }


        public int ApiVersion { get; set; }

        public string AppVersion { get; set; }

        public string BuildVersion { get; set; }

        /// <summary>
        /// Excluded from JSON, so the type is known only locally.
        /// </summary>
        [JsonIgnore]
        public LogEnum Type { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// True only for LogEnum.Error; every other type counts as not an error.
        /// </summary>
        public bool IsError => Type == LogEnum.Error;


        /// <summary>
        /// Converts the epoch seconds to local time with a day.month.year, 24-hour pattern and no
        /// leading zeros on day or month.
        /// </summary>
        [JsonIgnore]
        public string DateFormatted => DateUnix.FromUnixToLocalTime().ToString("d.M.yyyy HH:mm:ss");

        /// <summary>
        /// The tag, when present, replaces the message in the text, so a tagged entry never shows
        /// its message.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrWhiteSpace(Tag) ?
                    DateFormatted + " - " + Message :
                    DateFormatted + " - " + Tag;
        }
    }
}
