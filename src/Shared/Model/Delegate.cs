/*
 * Delegate entity holding a person's name parts, contact and social links, picture sync data,
 * company and role details, and flags such as speaker, lead and current user. Name parts feed the
 * cached FullName, which ToString returns. Properties marked JsonIgnore are kept out of JSON
 * payloads. Properties marked Ignore are not mapped to SQLite columns, so the lists of tag and
 * industry IDs must be filled separately after loading.
 */
using System;
using System.Collections.Generic;
using Conference.Shared.Helpers;
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{

    public class Delegate : BaseEntity
    {
        [Unique]
        public int DelegateID { get; set; }

        /// <summary>
        /// Academic titles (for example Dr, Professor)
        /// </summary>
        public string TitlePrefix { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Academic titles (for example M.D., M.S)
        /// </summary>
        public string TitlePostfix { get; set; }

        /// <summary>
        /// Backing cache for FullName; it stays empty until FullName is first read.
        /// </summary>
        private string fullName;
        /// <summary>
        /// Built once and then cached, so a later change to a name part is not reflected once a
        /// non-blank name has been stored.
        /// </summary>
        public string FullName
        {
            get
            {
                // A blank cache, or a helper result that was blank, causes the name to be rebuilt
                // on each read.
                if (!string.IsNullOrWhiteSpace(fullName))
                    return fullName;
                else
                {
                    // All five name parts, titles included, go to the helper in display order.
                    fullName = StringHelper.GetFullname(TitlePrefix, FirstName, MiddleName, LastName, TitlePostfix);
                    return fullName;
                }
            }
        }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string Picture { get; set; }

        public string PicturePath { get; set; }

        public string PictureLocalPath { get; set; }

        public long? PictureChangedUnix { get; set; }

        /// <summary>
        /// Excluded from JSON, so this download timestamp lives only in the local database.
        /// </summary>
        [JsonIgnore]
        public long? PictureLastDownloadedUnix { get; set; }

        /// <summary>
        /// min. 3 letters
        /// </summary>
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


        public int UserID { get; set; }

        public int? SponsorID { get; set; }

        /// <summary>
        /// Jestli Delegate je take prednasejici
        /// </summary>
        public bool IsSpeaker { get; set; }

        public bool IsActive { get; set; }
        public bool IsLead { get; set; }
        public long LeadCreatedUnix { get; set; }

        public bool IsCurrentUser { get; set; }

        [JsonIgnore]
        public string SearchIndex { get; set; }
        public RecordStatus Status { get; set; }

        /// <summary>
        /// This property ensures faster loading to CellViewModel. Do not use this property anywhere else.
        /// </summary>
        [JsonIgnore]
        public string FullName2 { get; set; }

        /// <summary>
        /// Not a database column; callers must fill these tag IDs themselves after a row is read.
        /// </summary>
        [Ignore]
        public List<int> Tags { get; set; }

        [Ignore]
        public List<int> IndustriesIam { get; set; }

        [Ignore]
        public List<int> IndustriesIamInterestedIn { get; set; }

        /// <summary>
        /// Lists and pickers that call ToString show the delegate's full name.
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }
    }
}
