/*
 * Holds long X and Y values and a Unix last-updated value, with no logic.
 */
namespace Conference.Shared
{
    public class PositionViewModel
    {
        public long X { get; set; }

        public long Y { get; set; }

        public long LastUpdatedUnix { get; set; }
    }
}
