namespace Conference.Helpers
{
    /// <summary>
    /// The app's modules, as the drawer lists them.
    /// </summary>
    public enum MenuType
    {
        Agenda,
        ScheduleMeeting,
        Delegate,
        Message,
        Notes,
        Sponsor,
        Questions,
        Polls,
        NetworkOpportunity,
        Media,
        SocialMedia,
        Map,
        User,
        Log
    }

    /// <summary>
    /// One row of the side menu.
    /// </summary>
    public class DrawerItem
    {
        public MenuType Type { get; set; }

        public string Title { get; set; }

        public int Icon { get; set; }

        public bool IsSelected { get; set; }
    }
}
