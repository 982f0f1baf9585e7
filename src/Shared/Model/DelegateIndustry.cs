using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    /// <summary>
    /// Link row between a delegate and an industry, as the delegate's own or one of interest.
    /// </summary>
    public class DelegateIndustry : BaseEntity
    {
        public int DelegateID { get; set; }
        public int IndustryID { get; set; }
        public DelegateIndustryType Type { get; set; }
    }
}
