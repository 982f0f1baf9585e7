/*
 * Data holder with a single Code string and no logic.
 */
using Conference.Shared.Model;

namespace Conference.Shared.ViewModel
{
    public class EventNextViewModel
    {
        public string Code { get; set; }
    }
}
