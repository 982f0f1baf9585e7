/*
 * Carries an email address and a code, with no logic.
 */
namespace Conference.Shared.ViewModel
{
    public class ResendNewPasswordViewModel
    {
        public string Email { get; set; }
        
        public string Code { get; set; }
    }
}
