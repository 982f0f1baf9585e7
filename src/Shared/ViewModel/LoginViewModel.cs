/*
 * Carries software version, hardware type and device type values, with no logic.
 */
using Conference.Shared.Model;

namespace Conference.Shared.ViewModel
{
    public class LoginViewModel
    {
        public string SoftVersion { get; set; }

        public string HWType { get; set; }

        public DeviceTypeEnum Type { get; set; }       
    }
}
