/*
 * Pairs a delegate with a list of tags, each with a name, ID and selection flag, plus a TagsMatch
 * count that is set from outside.
 */
using System.Collections.Generic;
using Conference.Shared.Model;

namespace Conference.Shared.ViewModel
{
    public class MeetMeViewModel
    {
        public Model.Delegate Delegate { get; set; }

        public List<DelegateTagViewModel> Tags { get; set; }

        public MeetMeViewModel()
        {
            Tags = new List<DelegateTagViewModel>();
        }

        public bool ContainsTag(int tagID)
        {
            // Linear search by ID; an empty list gives false.
            return Tags.FindIndex(x => x.TagID == tagID) != -1;
        }

        /// <summary>
        /// Not DB
        /// </summary>
        public int TagsMatch { get; set; }
    }
    
    public class DelegateTagViewModel
    {
        public string Name { get; set; }

        public int TagID { get; set; }

        public bool Selected { get; set; }

        /// <summary>
        /// Only TagID counts, so list searches, Distinct and hash sets treat same-ID tags as one,
        /// whatever their Name or Selected.
        /// </summary>
        public override bool Equals(object obj)
        {
            var tag = obj as DelegateTagViewModel;

            return tag != null && TagID == tag.TagID;
        }

        public override int GetHashCode()
        {
            // Hash follows TagID to agree with Equals.
            return TagID.GetHashCode();
        }
    }
}
