using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    /// <summary>
    /// A help overlay of one screen, shown until it was seen once.
    /// </summary>
    public class HelpItem : BaseEntity
    {
        public int HelpItemID { get; set; }

        public string Title { get; set; }

        public string ImageName { get; set; }

        public bool WasSeen { get; set; }
    }
}
