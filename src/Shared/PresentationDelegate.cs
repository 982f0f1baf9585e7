/*
 * Entity linking a presentation ID with a delegate ID, built on BaseEntity.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared
{
    /// <summary>
    /// Presentation for delegate.
    /// </summary>
    public class PresentationDelegate : BaseEntity
    {
        public int PresentationID { get; set; }
        
        public int DelegateID { get; set; }
    }
}
