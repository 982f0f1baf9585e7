using System;
using Conference.Shared.Helpers;
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{
    /// <summary>
    /// User note, optionally attached to a delegate, sponsor or presentation.
    /// </summary>
    public class Note : BaseEntity
    {
        /// <summary>
        /// Get The API NoteID. It returns negative ID
        /// </summary>
        [Indexed]
        public int NoteID { get; set; }

        public string Title { get; set; }
        public string Content { get; set; }
        public long DateUnix { get; set; }

        public int? DelegateID { get; set; }

        public int? SponsorID { get; set; }

        public int? PresentationID { get; set; }

        /// <summary>
        /// Derived from which link is set, checked in the order delegate, sponsor, presentation;
        /// with none set it is a custom note.
        /// </summary>
        public NoteType Type
        {
            get
            {
                if (DelegateID.HasValue)
                    return NoteType.Delegate;
                if (SponsorID.HasValue)
                    return NoteType.Sponsor;
                if (PresentationID.HasValue)
                    return NoteType.Presentation;

                return NoteType.Custom;
            }
        }

        /// <summary>
        /// Sometimes delegate with presentation can be deleted. Therefore you need to set to the note InActive to preserve user created note.
        /// </summary>
        public RecordStatus Status { get; set; }
    }
}
