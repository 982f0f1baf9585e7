/*
 * A file that belongs to one sponsor through SponsorID, given by its path and file type.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class SponsorDocument : BaseEntity
    {
        public int SponsorDocumentID { get; set; }

        public int SponsorID { get; set; }

        public string FilePath { get; set; }

        public string FileType { get; set; }
    }
}
