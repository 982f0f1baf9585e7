using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    /// <summary>
    /// Link row between a delegate and a tag.
    /// </summary>
    public class DelegateTag : BaseEntity
    {
        public int DelegateID { get; set; }
        public int TagID { get; set; }
    }
}
