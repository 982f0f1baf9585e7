/*
 * A tag that DelegateTag rows link to delegates through TagID.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class Tag : BaseEntity
    {
        public int TagID { get; set; }

        public string Title { get; set; }
    }
}
