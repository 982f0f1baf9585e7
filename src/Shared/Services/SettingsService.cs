using System.Collections.Generic;
using System.Threading.Tasks;
using Conference.Shared.Helpers;
using Conference.Shared.ViewModel;

namespace Conference.Shared.Services
{
    /// <summary>
    /// Settings of the app's modules, kept on the conference server.
    /// </summary>
    public class SettingsService
    {
        public const string URL_MODULE_SETTING = ApiClient.ApiUrl + "/api/conference/setting?module=";

        /// <summary>
        /// The stored settings document of a module, or null when the module has none.
        /// </summary>
        public async Task<ModuleSettingViewModel> GetModuleSettingAsync(string moduleName)
        {
            using (var client = new ApiClient(null))
            {
                return await client.GetAsync<ModuleSettingViewModel>(URL_MODULE_SETTING + System.Net.WebUtility.UrlEncode(moduleName), true);
            }
        }
    }

    /// <summary>
    /// The settings JSON of a module: an array of Settings, each a list of name/value pairs.
    /// </summary>
    public static class JSONSettings
    {
        public class Settings
        {
            public List<Setting> SettingsList { get; set; }
        }

        public class Setting
        {
            public string name { get; set; }

            public string value { get; set; }
        }

        /// <summary>
        /// A switch setting is on when its value is "true", "1" or "on".
        /// </summary>
        public static bool IsSwitchActive(this string value)
        {
            return value != null && (value.Trim().ToLower() == "true" || value.Trim() == "1" || value.Trim().ToLower() == "on");
        }
    }
}
