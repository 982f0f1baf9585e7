using System;
using System.Collections.Generic;
using Conference.Shared.Helpers;
using Conference.Shared.Infrastructure;
using Conference.Shared.ViewModel;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Conference.Shared.Model
{
    /// <summary>
    /// Agenda item, with times kept as epoch seconds and shown in TimeZoneIANA.
    /// </summary>
    public class Presentation : BaseEntity
    {
        [Indexed]
        public int PresentationID { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        private long startDateUnix;

        private long endDateUnix;

        public long StartDateUnix
        {
            get { return startDateUnix; }
            set
            {
                // Clears the cached local time so the next read recomputes it.
                this.startDateEventLocal = DateTime.MinValue;

                startDateUnix = value;
            }
        }
        public long EndDateUnix
        {
            get {
                return endDateUnix;
            }
            set
            {
                this.endDateEventLocal = DateTime.MinValue;

                endDateUnix = value;
            }
        }

        /// <summary>
        /// Not taken from JSON; it must be set locally before the local times are first read.
        /// </summary>
        [JsonIgnore]
        public string TimeZoneIANA { get; set; }

        private DateTime startDateEventLocal;

        private DateTime endDateEventLocal;

        public DateTime StartDateEventLocal
        {
            get
            {
                // DateTime.MinValue marks an empty cache; the zone in use at first read sticks
                // until a date setter runs.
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
        /// True for presentation pause or lunch.
        /// </summary>
        public bool IsBreak { get; set; }

        public bool IsMilestone { get; set; }
        

        /// <summary>
        /// Location is plain text string. No dependencies on other entities.
        /// </summary>
        public string LocationTitle { get; set; }

        public int DelegateID { get; set; }


        public int SessionID { get; set; }


        /// <summary>
        /// How many times does the event last. Period in days. Cannot go over the duration of the event.
        /// </summary>
        public int EventDay { get; set; }

        public string AttachedFileUrl { get; set; }

        public bool IsPanel { get; set; }

        public bool IsNetworkOpportunity { get; set; }

        public int Capacity { get; set; }

        /// <summary>
        /// Local schedule flag, not exchanged as JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsScheduled { get; set; }

        [Ignore]
        [JsonIgnore]
        public Session Session { get; set; }

        public override string ToString()
        {
            return this.Title;
        }

        public string StartFormatted => this.StartDateEventLocal.ToShortUsTimeFormat();

        public string EndFormatted => this.EndDateEventLocal.ToShortUsTimeFormat();

        /// <summary>
        /// For example "9:00 AM - 10:30 AM", given the helper formats time as its name says.
        /// </summary>
        public string TimeFormatted => $"{this.StartFormatted} - {this.EndFormatted}";

        public RecordStatus Status { get; set; }

        /// <summary>
        /// This proprty is only for tiles for quick speakers loading
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string Speaker { get; set; }

        /// <summary>
        /// This proprty is filled from PresentationDelegates table on local only
        /// ID of all delegates that should attend this presentation
        /// </summary>
        [Ignore]
        public List<int> Delegates { get; set; }

        /// <summary>
        /// This proprty is filled from Scheduledelegates table on local only. The delegates are scheduled for this presentation.
        /// ID of all delegates that should attend this presentation
        /// </summary>
        [Ignore]
        public List<DelegateScheduleViewModel> ScheduledDelegates { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Title2 { get; set; }
    }
}
