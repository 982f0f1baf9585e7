/*
 * A sponsor, stored locally as one row and exchanged with the server as JSON. SQLite's Ignore
 * keeps the session, category, document and badge lists out of the table, so they are filled only
 * when the sponsor comes from the server or is assembled by code. JsonIgnore keeps Letter,
 * LogoLastDownloadedUnix and Badges out of the JSON, so these stay local. Badges starts as an
 * empty list on every new object, but the other lists can be null. ToString gives the title, so a
 * control that shows the object as text shows the sponsor's name.
 */
using System.Collections.Generic;
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Conference.Shared.Model
{
    public class Sponsor : BaseEntity
    {
        public int SponsorID { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Section heading of the list: the title's first letter, upper case.
        /// </summary>
        [JsonIgnore]
        public string Letter => string.IsNullOrEmpty(Title) ? "" : Title.Substring(0, 1).ToUpper();

        public string Description { get; set; }
        public string Booth { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }

        public string Logo { get; set; }
        public string LogoPath { get; set; }
        public string LogoLocalPath { get; set; }
        public long? LogoChangedUnix { get; set; }

        [JsonIgnore]
        public long? LogoLastDownloadedUnix { get; set; }

        public string LinkedIn { get; set; }
        public string LinkedInUri { get; set; }
        public string Twitter { get; set; }
        public string TwitterUri { get; set; }
        public string Xing { get; set; }
        public string Facebook { get; set; }
        public string FacebookUri { get; set; }
        public string GooglePlus { get; set; }
        public string Website { get; set; }

        public int? DelegateID { get; set; }

        public bool IsMediaPartner { get; set; }

        public RecordStatus Status { get; set; }

        /// <summary>
        /// Link rows hold these; the server sends them inline.
        /// </summary>
        [Ignore]
        public List<Session> Sessions { get; set; }

        [Ignore]
        public List<SponsorCategory> SponsorCategories { get; set; }

        [Ignore]
        public List<SponsorDocument> SponsorDocuments { get; set; }

        [Ignore]
        [JsonIgnore]
        public List<BadgeViewModel> Badges { get; set; } = new List<BadgeViewModel>();

        public override string ToString()
        {
            return Title;
        }
    }
}
