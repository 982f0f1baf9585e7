/*
 * Holds a badge's title and color text for display, with no logic.
 */
namespace Conference.Shared
{
    public class BadgeViewModel
    {
        public string Title { get; set; }

        public string Color { get; set; }
    }
}
