using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    /// <summary>
    /// Link row between a sponsor and a sponsor category.
    /// </summary>
    public class SponsorSponsorCategory : BaseEntity
    {
        public int SponsorID { get; set; }
        public int SponsorCategoryID { get; set; }
    }
}
