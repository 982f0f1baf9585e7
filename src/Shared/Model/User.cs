/*
 * The user profile, kept locally as a row and sent to the server as JSON. ID is the local key and
 * UserID is the server's. FullName has no setter and is computed on every read from the non-blank
 * name parts; for example, a null middle name gives "Ann Lee". Being a public getter, it is also
 * written into the JSON. The JsonIgnore fields, such as the picture download time and the sync
 * bookkeeping, never leave the device. The Ignore lists of tag and industry IDs are not table
 * columns, so they hold values only when they come from JSON or are set in code.
 */
using System.Collections.Generic;
using Conference.Shared.Helpers;
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Conference.Shared.Model
{
    /// <summary>
    /// The signed-in user's own profile, with the device and sync bookkeeping of this install.
    /// </summary>
    public class User : BaseEntity
    {
        public int UserID { get; set; }

        public string TitlePrefix { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string TitlePostfix { get; set; }

        public string FullName => StringHelper.GetFullname(TitlePrefix, FirstName, MiddleName, LastName, TitlePostfix);

        public string Email { get; set; }
        public bool IsEmailVisible { get; set; }
        public string Phone { get; set; }

        public string Picture { get; set; }
        public string PicturePath { get; set; }
        public string PictureLocalPath { get; set; }
        public long? PictureChangedUnix { get; set; }

        [JsonIgnore]
        public long? PictureLastDownloadedUnix { get; set; }

        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string About { get; set; }

        public string LinkedIn { get; set; }
        public string LinkedInUri { get; set; }
        public string Twitter { get; set; }
        public string TwitterUri { get; set; }
        public string Xing { get; set; }
        public string Facebook { get; set; }
        public string FacebookUri { get; set; }
        public string GooglePlus { get; set; }
        public string Website { get; set; }

        public bool IsShareLocationEnabled { get; set; }

        /// <summary>
        /// Local bookkeeping: the registered device, the server time of the last full sync and the
        /// app version that ran it.
        /// </summary>
        [JsonIgnore]
        public string DeviceID { get; set; }

        [JsonIgnore]
        public long? LastSynced { get; set; }

        [JsonIgnore]
        public string LastVersion { get; set; }

        [Ignore]
        public List<int> Tags { get; set; }

        [Ignore]
        public List<int> IndustriesIam { get; set; }

        [Ignore]
        public List<int> IndustriesIamInterestedIn { get; set; }
    }
}
