/*
 * Carries one delegate's name parts, job, company and picture for a schedule entry. FullName is
 * stored on its own and is not built from the name parts here, so it must be set alongside them.
 */
namespace Conference.Shared.ViewModel
{
    public class DelegateScheduleViewModel
    {
        public int DelegateID { get; set; }
        
        public string TitlePrefix { get; set; }
        
        public string FirstName { get; set; }
        
        public string MiddleName { get; set; }
        
        public string LastName { get; set; }
        
        public string TitlePostfix { get; set; }
        
        public string JobTitle { get; set; }

        public string About { get; set; }

        public string FullName { get; set; }
        
        public int ScheduleID { get; set; }

        public string CompanyName { get; set; }

        public string Picture { get; set; }

        public string PicturePath { get; set; }
    }
}
