using System;
using Conference.Shared.Helpers;
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Conference.Shared.Model
{
    /// <summary>
    /// Event details, with start and end kept as epoch seconds and shown in the event's own time
    /// zone.
    /// </summary>
    public class Event : BaseEntity
    {
        public int EventID { get; set; }

        /// <summary>
        /// Short text for easy event identification (16 lenght) e.g.: IFA2017.
        /// </summary>
        public string Code { get; set; }

        public string Title { get; set; }

        public string SupportEmail { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Event supports only one site
        /// </summary>
        public string Website { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Setting the epoch value clears the cached local date so it is recomputed on next read.
        /// </summary>
        public long StartDateUnix { get { return startDateUnix; } set { this.startDateEventLocal = DateTime.MinValue; startDateUnix = value; } }

        public long EndDateUnix { get { return endDateUnix; } set { this.endDateEventLocal = DateTime.MinValue; endDateUnix = value; } }

        private long startDateUnix;

        private long endDateUnix;

        /// <summary>
        /// DateTime.MinValue marks the cache as empty.
        /// </summary>
        private DateTime startDateEventLocal;

        private DateTime endDateEventLocal;

        public DateTime StartDateEventLocal
        {
            get
            {
                // The conversion uses TimeZoneIANA as it is at the first read; changing
                // TimeZoneIANA later leaves the cached date stale.
                if (this.startDateEventLocal == DateTime.MinValue)
                {
                    this.startDateEventLocal = TimeZoneHelper.ConvertToTimeZone(this.StartDateUnix, this.TimeZoneIANA);
                }

                return this.startDateEventLocal;
            }
        }
        public DateTime EndDateEventLocal
        {
            get
            {
                if (this.endDateEventLocal == DateTime.MinValue)
                {
                    this.endDateEventLocal = TimeZoneHelper.ConvertToTimeZone(this.EndDateUnix, this.TimeZoneIANA);
                }

                return this.endDateEventLocal;
            }
        }

        /// <summary>
        /// Time zone format on the server. Currently not in use.
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// IANA time zone format needed for calendar entries.
        /// </summary>
        public string TimeZoneIANA { get; set; }

        /// <summary>
        /// Event location is plain text string. No dependencies on other entities.
        /// </summary>
        public string LocationTitle { get; set; }

        /// <summary>
        /// Address on which the event takes place.
        /// </summary>
        public string LocationAddress { get; set; }

        /// <summary>
        /// Event supports only one LinkedIn group link
        /// </summary>
        public string LinkedIn { get; set; }
        public string LinkedInUri { get; set; }
        public string Xing { get; set; }
        public string GooglePlus { get; set; }
        public string RssFeed { get; set; }
        public string Youtube { get; set; }

        /// <summary>
        /// Event supports only one site
        /// </summary>
        public string Facebook { get; set; }
        public string FacebookUri { get; set; }
        public string Twitter { get; set; }
        public string TwitterUri { get; set; }
        public string TwitterHashtag { get; set; }

        /// <summary>
        /// Event supports only one logo. Format should be 4:3.
        /// </summary>
        public string Logo { get; set; }

        public string LogoPath { get; set; }

        public string LogoLocalPath { get; set; }

        public long? LogoChangedUnix { get; set; }

        public long? LogoLastDownloadedUnix { get; set; }

        /// <summary>
        /// Event supports only square logo. Format should be 1:1.
        /// </summary>
        public string SquareLogo { get; set; }

        public string SquareLogoPath { get; set; }

        public string SquareLogoLocalPath { get; set; }

        public long? SquareLogoChangedUnix { get; set; }

        public long? SquareLogoLastDownloadedUnix { get; set; }

        /// <summary>
        /// Event supports only one map picture on the root screen
        /// </summary>
        public string Map { get; set; }

        /// <summary>
        /// Event supports only one map picture on the root screen
        /// </summary>
        public string MapPath { get; set; }

        /// <summary>
        /// Event supports only one map picture on the root screen
        /// </summary>
        public string MapLocalPath { get; set; }

        /// <summary>
        /// Event supports only one map picture on the root screen
        /// </summary>
        public long? MapChangedUnix { get; set; }

        /// <summary>        
        /// Event supports only one map picture on the root screen
        /// </summary>
        public long? MapLastDownloadedUnix { get; set; }

        /// <summary>
        /// Event supports only one html map picture on the root screen
        /// </summary>
        public string HtmlMap { get; set; }

        /// <summary>
        /// Event supports only one html map picture on the root screen
        /// </summary>
        public string HtmlMapPath { get; set; }

        /// <summary>
        /// Event supports only one html map picture on the root screen
        /// </summary>
        public string HtmlMapLocalPath { get; set; }

        /// <summary>
        /// Event supports only one html map picture on the root screen
        /// </summary>
        public long? HtmlMapChangedUnix { get; set; }

        /// <summary>
        /// Event supports only one html map picture on the root screen
        /// </summary>
        public long? HtmlMapLastDownloadedUnix { get; set; }

        /// <summary>
        /// Event supports only one location picture on the root screen
        /// </summary>
        public string LocationPicture { get; set; }

        /// <summary>
        /// Event supports only one location picture on the root screen
        /// </summary>
        public string LocationPicturePath { get; set; }

        /// <summary>
        /// Event supports only one location picture on the root screen
        /// </summary>
        public string LocationPictureLocalPath { get; set; }

        /// <summary>
        /// Event supports only one location picture on the root screen
        /// </summary>
        public long? LocationPictureChangedUnix { get; set; }

        /// <summary>
        /// Event supports only one location picture on the root screen
        /// </summary>
        public long? LocationPictureLastDownloadedUnix { get; set; }

        [Ignore, JsonIgnore]
        public string Duration { get { return string.Format("{0} - {1}", this.StartDateEventLocal.ToShortDateString(), this.EndDateEventLocal.ToShortDateString()); } }

        [Ignore, JsonIgnore]
        public int DayCount => (this.EndDateEventLocal.Date - this.StartDateEventLocal.Date).Days + 1;
    }
}
