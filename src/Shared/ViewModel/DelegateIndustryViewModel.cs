/*
 * Pairs a delegate with a list of selectable industries, each with a name, ID, selection flag and
 * type.
 */
using System.Collections.Generic;
using Conference.Shared.Model;

namespace Conference.Shared.ViewModel
{
    public class DelegateIndustryViewModel
    {
        public string Name { get; set; }

        public int IndustryID { get; set; }

        public bool Selected { get; set; }

        public DelegateIndustryType Type { get; set; }

        /// <summary>
        /// Only IndustryID counts, so Contains, Distinct and hash sets treat items with the same ID
        /// as one, whatever their Name, Selected or Type.
        /// </summary>
        public override bool Equals(object obj)
        {
            var industry = obj as DelegateIndustryViewModel;

            return industry != null && IndustryID == industry.IndustryID;
        }

        public override int GetHashCode()
        {
            // Follows IndustryID so that equal items share a hash, as Equals requires.
            return IndustryID.GetHashCode();
        }
    }

    public class IndustryViewModel
    {
        public Model.Delegate Delegate { get; set; }

        public List<DelegateIndustryViewModel> Industries { get; set; }

        public IndustryViewModel()
        {
            Industries = new List<DelegateIndustryViewModel>();
        }

        public bool ContainsIndustry(int industryID)
        {
            // Linear search by ID; an empty list gives false.
            return Industries.FindIndex(x => x.IndustryID == industryID) != -1;
        }

        /// <summary>
        /// Not DB
        /// </summary>
        public int IndustriesMatch { get; set; }
    }
}
