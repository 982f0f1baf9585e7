/*
 * An industry that DelegateIndustry rows refer to through IndustryID.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class Industry : BaseEntity
    {
        public int IndustryID { get; set; }

        public string Title { get; set; }
    }
}
