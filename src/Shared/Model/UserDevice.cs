/*
 * Plain device record with an ID string and device type; it does not derive from BaseEntity.
 */
using Conference.Shared.Infrastructure;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{
    public class UserDevice
    {
        public string DeviceID { get; set; }

        public DeviceTypeEnum Type { get; set; } 
    }
}
