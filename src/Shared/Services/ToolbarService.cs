/*
 * Turns a module's stored JSON settings into toolbar items. It loads the settings record for the
 * module name, deserializes a list of Settings and uses only the first one, then maps each name
 * and value pair to a ToolbarItemViewModel according to its name. It returns an empty list when
 * there is no record or no settings, and null when the JSON cannot be read.
 */
using System;
using System.Collections.Async;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.ViewModel;

namespace Conference.Shared.Services
{
    public static class ToolbarService
    {
        public static async Task<List<ToolbarItemViewModel>> LoadToolbarItemsAsync(string moduleName)
        {
            var viewModels = new List<ToolbarItemViewModel>();

            var settingsService = new SettingsService();
            var jsonDocument = await settingsService.GetModuleSettingAsync(moduleName);
            if (jsonDocument == null) return viewModels;

            JSONSettings.Settings settings = null;

            try
            {
                // An empty JSON array makes First throw, which the catch below turns into a null
                // result.
                settings = Conference.Shared.Helpers.JsonConvert.DeserializeObject<List<JSONSettings.Settings>>(jsonDocument.Settings).First();
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(DelegateService), ex);
                // Returns null rather than an empty list, so a caller can tell a parse failure
                // from a module with no items.
                return null;
            }

            if (settings == null)
                return viewModels;

            // Each setting is handled on its own parallel task, so the order of the returned items
            // is not guaranteed to match the order in SettingsList, and every task adds to the
            // same shared list, one task at a time under its lock.
            await settings.SettingsList.ParallelForEachAsync(async s =>
            {
                int categoryId;
                int menuID;

                // The lock covers the whole switch; the body has no await, so it is held only
                // while one item is added.
                lock (viewModels)
                switch (s.name)
                {
                    // These items need an integer value. Example: "12" adds Value 12, while a
                    // missing or non-numeric value like "abc" leaves the item out.
                    case ToolbarItemNames.Agenda:
                    case ToolbarItemNames.Exhibitors:
                    case ToolbarItemNames.Feed:
                    case ToolbarItemNames.Speakers:
                        if (string.IsNullOrWhiteSpace(s.value) ||
                            !int.TryParse(s.value, out categoryId))
                            break;
                        viewModels.Add(new ToolbarItemViewModel
                        {
                            Name = s.name,
                            Value = categoryId,
                            IsActive = true
                        });
                        break;
                    // Same rule as above, with the number taken as a menu ID.
                    case ToolbarItemNames.Main:
                        if (string.IsNullOrWhiteSpace(s.value) ||
                            !int.TryParse(s.value, out menuID))
                            break;
                        viewModels.Add(new ToolbarItemViewModel
                        {
                            Name = s.name,
                            Value = menuID,
                            IsActive = true
                        });
                        break;
                    // On/off items are always added with Value -1; IsActive comes from the value
                    // through IsSwitchActive.
                    case ToolbarItemNames.Meetings:
                        viewModels.Add(new ToolbarItemViewModel
                        {
                            Name = s.name,
                            Value = -1,
                            IsActive = s.value.IsSwitchActive()
                        });
                        break;
                    case ToolbarItemNames.Twitter:
                        viewModels.Add(new ToolbarItemViewModel
                        {
                            Name = s.name,
                            Value = -1,
                            IsActive = s.value.IsSwitchActive(),
                            IconUrl = "icon_twitter.png"
                        });
                        break;
                    case ToolbarItemNames.Website:
                        viewModels.Add(new ToolbarItemViewModel
                        {
                            Name = s.name,
                            Value = -1,
                             IsActive = s.value.IsSwitchActive(),
                            IconUrl = "icon_website.png"
                        });
                        break;
                    case ToolbarItemNames.MyProfile:
                        viewModels.Add(new ToolbarItemViewModel
                        {
                            Name = s.name,
                            Value = -1,
                            IsActive = s.value.IsSwitchActive()
                        });
                        break;
                    case ToolbarItemNames.Location:
                        viewModels.Add(new ToolbarItemViewModel
                        {
                            Name = s.name,
                            Value = -1,
                            IsActive = s.value.IsSwitchActive(),
                            IconUrl = "location2.png"
                        });
                    break;
                    case ToolbarItemNames.InfoDesk:
                        viewModels.Add(new ToolbarItemViewModel
                        {
                            Name = s.name,
                            Value = -1,
                            IsActive = s.value.IsSwitchActive(),
                            IconUrl = "infodesk.png"
                        });
                        break;
                    default:
                        // Unknown names are kept only when they start with the Url prefix; the
                        // value becomes the link and the item is always active. Every other name
                        // is dropped.
                        if (s.name.StartsWith(ToolbarItemNames.Url))
                        {
                            viewModels.Add(new ToolbarItemViewModel
                            {
                                Name = s.name,
                                Value = -1,
                                IsActive = true,
                                IconUrl = "icon_twitter.png",
                                IsUrl = true,
                                UrlLink = s.value
                            });
                        }
                        break;
                }
            });

            return viewModels;
        }
    }
}
