namespace Conference.Shared.ViewModel
{
    /// <summary>
    /// One item of a module's toolbar, from the module's settings.
    /// </summary>
    public class ToolbarItemViewModel
    {
        public string Name { get; set; }

        /// <summary>
        /// Category or menu ID; -1 for switch items.
        /// </summary>
        public int Value { get; set; }

        public bool IsActive { get; set; }

        public string IconUrl { get; set; }

        public bool IsUrl { get; set; }

        public string UrlLink { get; set; }
    }

    public static class ToolbarItemNames
    {
        public const string Agenda = "Agenda";
        public const string Exhibitors = "Exhibitors";
        public const string Feed = "Feed";
        public const string Speakers = "Speakers";
        public const string Main = "Main";
        public const string Meetings = "Meetings";
        public const string Twitter = "Twitter";
        public const string Website = "Website";
        public const string MyProfile = "MyProfile";
        public const string Location = "Location";
        public const string InfoDesk = "InfoDesk";
        public const string Url = "Url";
    }

    /// <summary>
    /// A module's settings document as the server stores it.
    /// </summary>
    public class ModuleSettingViewModel
    {
        public string Module { get; set; }

        public string Settings { get; set; }
    }
}
