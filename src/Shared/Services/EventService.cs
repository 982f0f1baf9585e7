/*
 * Keeps the locally stored conference event in step with the server and derives day numbers from
 * its dates. SyncEventWithServerAsync fetches the server event. It then either copies the server
 * fields onto the stored event or inserts the server event when none is stored. When the IANA zone
 * changes it moves presentations and schedules to the new zone, then runs five image downloads in
 * turn; each download saves the event unless its download yields no path. A static flag shared by
 * all instances stops overlapping syncs, and a static field caches the day count after its first
 * computation. The day methods read the stored event and return 0 when there is none.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.ViewModel;
using System.IO;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class EventService
    {
        public const string TAG = "coEventService";

        public const string URL = "https://api.app-backend.example//api/conference/event";

        private const string NextEventUrl = "https://api.app-backend.example//api/conference/event/next";

        private const string ImageBaseUrl = "https://api.app-backend.example/";

        /// <summary>
        /// Guards only the check-and-set of isSyncing. Being static, it serialises syncs across
        /// every EventService instance, not per instance.
        /// </summary>
        private static readonly object syncLocker = new object();
        /// <summary>
        /// True while a sync runs. A second caller that sees it gets the stored event back instead
        /// of starting another sync. It is cleared in the finally block of
        /// SyncEventWithServerAsync.
        /// </summary>
        private static bool isSyncing = false;

        private IConnectivity connectivityManager;

        /// <summary>
        /// Cached number of event days, shared by all instances, where 0 means not yet computed.
        /// Once nonzero, GetDayCountAsync returns it without reading the repository again.
        /// </summary>
        private static int dayCount = 0;

        /// <summary>
        /// Builds default repositories and a FileService over the same connectivity object. The
        /// second constructor lets callers supply their own.
        /// </summary>
        public EventService(IConnectivity connectivityManager) : this(connectivityManager, new EventRepository(), new PresentationRepository(), new ScheduleRepository(), new FileService(connectivityManager))
        {
        }

        public EventService(IConnectivity connectivityManager, EventRepository eventRepo,
            PresentationRepository presentationRepo, ScheduleRepository scheduleRepo, FileService fileService)
        {
            this.connectivityManager = connectivityManager;
            this.FileService = fileService;            
            this.EventRepo = eventRepo;
            this.PresentationRepo = presentationRepo;
            this.ScheduleRepo = scheduleRepo;
        }

        public EventRepository EventRepo { get; set; }
        private PresentationRepository PresentationRepo { get; set; }
        private ScheduleRepository ScheduleRepo { get; set; }
        private FileService FileService { get; set; }

        /// <summary>
        /// Gets the next event in the future from the server.
        /// </summary>
        /// <returns></returns>
        public async Task<EventNextViewModel> GetNextEventAsync()
        {
            // A new ApiClient is created and disposed for each call, and the result goes straight
            // back to the caller without being stored locally.
            using (var client = new ApiClient(connectivityManager))
            {
                return await client.GetAsync<EventNextViewModel>(NextEventUrl);
            }
        }

        /// <summary>
        /// Gets the nearest day based on a comparison of today's date to the events
        /// start and endDate
        /// </summary>
        /// <returns>Int nearestDay</returns>
        public async Task<int> GetNearestDayAsync()
        {
            // The result is a zero-based index into the event's days, not a day number. With no
            // stored event it is 0.
            var eventLocal = await EventRepo.GetEventAsync();
            if (eventLocal == null)
                return 0;

            // Builds one entry per calendar day from the start date up to the end. A start on the
            // 10th and an end on the 12th at 18:00 gives three dates, because the 12th at 00:00 is
            // still not later than the end.
            DateTime currentDate = eventLocal.StartDateEventLocal.Date;
            var dates = new List<DateTime>();
            while (currentDate <= eventLocal.EndDateEventLocal)
            {
                dates.Add(currentDate.Date);
                currentDate = currentDate.AddDays(1);
            }
            // Today is taken in the event's own time zone rather than the device's, by way of a
            // Unix time. Near midnight the two dates can therefore differ.
            var nowUnix = DateTimeExtensions.FromLocalTimeToUnixTime(DateTime.Now, true);
            var todayEvent = TimeZoneHelper.ConvertToTimeZone(nowUnix, eventLocal.TimeZoneIANA);
            var today = todayEvent.Date;
            // With days from the 10th to the 12th and today the 11th, the last branch returns
            // IndexOf(11th) = 1. If today is the 12th or later, the second branch returns Count -
            // 1 = 2.
            if (eventLocal.StartDateEventLocal.Date >= today)
            {
                // Event is starting today or in the future, so show the first day                
                return 0;
            }
            else if (eventLocal.EndDateEventLocal.Date <= today)
            {
                // Event is over, so set to last day
                return dates.Count - 1;
            }
            else
            {
                // Event is currently running, so get presentations from the current day
                return dates.IndexOf(today);
            }
        }

        /// <summary>
        /// Gets the day of presntation
        /// </summary>
        /// <returns>Int presntationDay</returns>
        public async Task<int> GetPresentationDayAsync(DateTime presentationDate)
        {
            // Unlike GetNearestDayAsync, this result is one-based. The 0 returned when no event is
            // stored therefore lies outside the range of real days.
            var eventLocal = await EventRepo.GetEventAsync();
            if (eventLocal == null)
            {
                return 0;
            }
            
            // Counts calendar days from 1. A presentation on the 11th at 08:00, for an event
            // starting on the 10th at 09:00, is 1 day on, plus 1 = day 2.
            return (presentationDate.Date - eventLocal.StartDateEventLocal.Date).Days + 1;
        }
        
        /// <summary>
        /// Synchronizes the event with the server. If no event is available
        /// on the server, the local event is returned.
        /// </summary>
        /// <returns></returns>
        public async Task<Event> SyncEventWithServerAsync()
        {
            // The stored event is read before any check, so every early exit and the catch block
            // have it to return.
            var localEvent = await EventRepo.GetEventAsync(true);

            // When offline, no sync is attempted and the flag is left untouched.
            if (!connectivityManager.IsConnected)
            {
                return localEvent;
            }

            // The check and the set happen together under the lock, so two callers cannot both see
            // false and both start a sync.
            lock (syncLocker)
            {
                if (isSyncing)
                {
                    return localEvent;
                }
                isSyncing = true;
            }

            // Everything after the flag is set sits inside this try. The finally therefore clears
            // the flag on success, on the not-found exception and on any network or storage
            // failure.
            try
            {
                Event serverEvent;
                using (var client = new ApiClient(connectivityManager))
                {
                    serverEvent = await client.GetAsync<Event>(URL, forceRefresh: true);
                }

                if (serverEvent == null)
                {
                    // Thrown only to reach the catch below, which logs it and returns the stored
                    // event.
                    throw new Exception("Event was not found");
                }

                // With no stored event, the server object itself is inserted and then used for the
                // downloads.
                if (localEvent == null)
                {
                    localEvent = serverEvent;
                    await EventRepo.InsertAsync(localEvent);
                }
                else
                {
                    // Fields are copied one by one onto the stored object rather than replacing
                    // it. Values held only locally survive the sync, such as the LocalPath and
                    // LastDownloadedUnix values the downloads compare against.
                    localEvent.Code = serverEvent.Code;
                    localEvent.Title = serverEvent.Title;
                    localEvent.SupportEmail = serverEvent.SupportEmail;
                    localEvent.Website = serverEvent.Website;
                    localEvent.Phone = serverEvent.Phone;
                    localEvent.Description = serverEvent.Description;
                    localEvent.LocationTitle = serverEvent.LocationTitle;
                    localEvent.LocationAddress = serverEvent.LocationAddress;
                    localEvent.LinkedIn = serverEvent.LinkedIn;
                    localEvent.LinkedInUri = serverEvent.LinkedInUri;
                    localEvent.Xing = serverEvent.Xing;
                    localEvent.GooglePlus = serverEvent.GooglePlus;
                    localEvent.RssFeed = serverEvent.RssFeed;
                    localEvent.Youtube = serverEvent.Youtube;
                    localEvent.Facebook = serverEvent.Facebook;
                    localEvent.FacebookUri = serverEvent.FacebookUri;
                    localEvent.Twitter = serverEvent.Twitter;
                    localEvent.TwitterUri = serverEvent.TwitterUri;
                    localEvent.TwitterHashtag = serverEvent.TwitterHashtag;
                    localEvent.Logo = serverEvent.Logo;
                    localEvent.LogoChangedUnix = serverEvent.LogoChangedUnix;
                    localEvent.LogoPath = serverEvent.LogoPath;
                    localEvent.SquareLogo = serverEvent.SquareLogo;
                    localEvent.SquareLogoChangedUnix = serverEvent.SquareLogoChangedUnix;
                    localEvent.SquareLogoPath = serverEvent.SquareLogoPath;
                    localEvent.Map = serverEvent.Map;
                    localEvent.MapChangedUnix = serverEvent.MapChangedUnix;
                    localEvent.MapPath = serverEvent.MapPath;
                    localEvent.HtmlMap = serverEvent.HtmlMap;
                    localEvent.HtmlMapChangedUnix = serverEvent.HtmlMapChangedUnix;
                    localEvent.HtmlMapPath = serverEvent.HtmlMapPath;
                    localEvent.LocationPicture = serverEvent.LocationPicture;
                    localEvent.LocationPictureChangedUnix = serverEvent.LocationPictureChangedUnix;
                    localEvent.LocationPicturePath = serverEvent.LocationPicturePath;
                    localEvent.StartDateUnix = serverEvent.StartDateUnix;
                    localEvent.EndDateUnix = serverEvent.EndDateUnix;
                    localEvent.TimeZone = serverEvent.TimeZone;
                    // Presentations and schedules are converted only when the IANA zone differs,
                    // and before the event is updated. The plain TimeZone field is copied
                    // regardless.
                    if (localEvent.TimeZoneIANA != serverEvent.TimeZoneIANA)
                    {
                        localEvent.TimeZoneIANA = serverEvent.TimeZoneIANA;
                        await PresentationRepo.UpdateToTimeZoneAsync(serverEvent.TimeZoneIANA);
                        await ScheduleRepo.UpdateToTimeZoneAsync(serverEvent.TimeZoneIANA);
                    }
                    await EventRepo.UpdateAsync(localEvent);
                }

                // Download logo
                await DownloadLogoAsync(localEvent);
                // The downloads run one after another on the same object. Each save therefore also
                // persists the local paths set by the downloads before it.
                await DownloadSquareLogoAsync(localEvent);
                // Download map
                await DownloadMapAsync(localEvent);
                // Download HTML map
                await DownloadHtmlMapAsync(localEvent);
                // Download location picture
                await DownloadLocationPictureAsync(localEvent);                

                return localEvent;
            }
            catch (Exception ex)
            {
                // A failure partway through still returns the stored object. That object may
                // already hold the copied server fields and any downloads that finished.
                LogService.Error(this, ex);
                return localEvent;
            }
            finally
            {
                isSyncing = false;
            }
        }

        public async Task<int> GetDayCountAsync()
        {
            // The cache covers all instances. With no stored event, 0 is returned and nothing is
            // cached.
            if (dayCount != 0)
            {
                return dayCount;
            }

            var eventLocal = await this.EventRepo.GetEventAsync();
            if (eventLocal == null)
            {
                return 0;
            }
            // Counts calendar days inclusively, so a start on the 10th and an end on the 12th
            // gives 2 + 1 = 3. This matches the number of dates GetNearestDayAsync builds.
            dayCount = (eventLocal.EndDateEventLocal.Date - eventLocal.StartDateEventLocal.Date).Days + 1;
            return dayCount;
        }

        /// <summary>
        /// Downloads only when there is a path and a change time, and the change time is newer than
        /// the last download or there has been no download yet. A change at 200 with a last
        /// download at 100 downloads, while equal values skip.
        /// </summary>
        private async Task DownloadLogoAsync(Event ev)
        {
            if (!string.IsNullOrWhiteSpace(ev.LogoPath) &&
                ev.LogoChangedUnix.HasValue &&
                (!ev.LogoLastDownloadedUnix.HasValue || ev.LogoChangedUnix.Value > ev.LogoLastDownloadedUnix.Value))
            {
                // The request URL is the image base joined with the server path. The filename gets
                // a fresh random suffix each time, so each download is written under a new name.
                var localPath = await FileService.DownloadPictureAsync(ImageBaseUrl + ev.LogoPath, GetLogoFilename(ev));
                // The local path and last-download time are kept when the download yields no path,
                // so the next sync meets the condition again and retries.
                if (localPath == null)
                {
                    return;
                }
                ev.LogoLocalPath = localPath;
                ev.LogoLastDownloadedUnix = ev.LogoChangedUnix.Value;
            }
            else if (string.IsNullOrWhiteSpace(ev.LogoPath))
            {
                // A blank server path drops the local path but keeps the last-download time.
                ev.LogoLocalPath = null;
            }
            // Saves both after a download and when nothing was downloaded, but not when the
            // download returned null.
            await EventRepo.SaveAsync(ev);
        }

          /// <summary>
          /// Uses the same gating and retry as the logo, but appends w and h values of 200 to the
          /// request URL.
          /// </summary>
          private async Task DownloadSquareLogoAsync(Event ev)
        {
            if (!string.IsNullOrWhiteSpace(ev.SquareLogoPath) &&
                ev.SquareLogoChangedUnix.HasValue &&
                (!ev.SquareLogoLastDownloadedUnix.HasValue || ev.SquareLogoChangedUnix.Value > ev.SquareLogoLastDownloadedUnix.Value))
            {
                var localPath = await FileService.DownloadPictureAsync(ImageBaseUrl + ev.SquareLogoPath + "&w=200&h=200", GetSquareLogoFilename(ev));
                if (localPath == null)
                {
                    return;
                }
                ev.SquareLogoLocalPath = localPath;
                ev.SquareLogoLastDownloadedUnix = ev.SquareLogoChangedUnix.Value;
            }
            else if (string.IsNullOrWhiteSpace(ev.SquareLogoPath))
            {
                ev.SquareLogoLocalPath = null;
            }
            await EventRepo.SaveAsync(ev);
        }

        /// <summary>
        /// Uses the same gating, retry and save rules as the logo, for the map image.
        /// </summary>
        private async Task DownloadMapAsync(Event ev)
        {
            if (!string.IsNullOrWhiteSpace(ev.MapPath) &&
                ev.MapChangedUnix.HasValue &&
                (!ev.MapLastDownloadedUnix.HasValue || ev.MapChangedUnix.Value > ev.MapLastDownloadedUnix.Value))
            {
                var localPath = await FileService.DownloadPictureAsync(ImageBaseUrl + ev.MapPath, GetMapFilename(ev));
                if (localPath == null)
                {
                    return;
                }
                ev.MapLocalPath = localPath;
                ev.MapLastDownloadedUnix = ev.MapChangedUnix.Value;                    
            }
            else if (string.IsNullOrWhiteSpace(ev.MapPath))
            {
                ev.MapLocalPath = null;
            }
            await EventRepo.SaveAsync(ev);
        }

        /// <summary>
        /// The HTML map also goes through DownloadPictureAsync, under an .html filename.
        /// </summary>
        private async Task DownloadHtmlMapAsync(Event ev)
        {
            if (!string.IsNullOrWhiteSpace(ev.HtmlMapPath) &&
                ev.HtmlMapChangedUnix.HasValue &&
                (!ev.HtmlMapLastDownloadedUnix.HasValue || ev.HtmlMapChangedUnix.Value > ev.HtmlMapLastDownloadedUnix.Value))
            {
                var localPath = await FileService.DownloadPictureAsync(ImageBaseUrl + ev.HtmlMapPath, GetHtmlMapFilename(ev));
                if (localPath == null)
                {
                    return;
                }
                ev.HtmlMapLocalPath = localPath;
                ev.HtmlMapLastDownloadedUnix = ev.HtmlMapChangedUnix.Value;
            }
            else if (string.IsNullOrWhiteSpace(ev.HtmlMapPath))
            {
                ev.HtmlMapLocalPath = null;
            }
            await EventRepo.SaveAsync(ev);
        }

        /// <summary>
        /// Downloads LocationPicture
        /// </summary>
        /// <param name="ev">Event</param>
        /// <returns></returns>
        private async Task DownloadLocationPictureAsync(Event ev)
        {
            // Fallback if no LocationPictureChangedUnix given
            ev.LocationPictureChangedUnix = ev.LocationPictureChangedUnix ?? DateTime.Now.FromLocalTimeToUnixTime(true);

            // Because of the fallback above, the change time always has a value here. With no
            // earlier download the picture is fetched. When the server sends no change time, each
            // sync stamps the current time, which is later than the last download, so the picture
            // is fetched again.
            if (!string.IsNullOrWhiteSpace(ev.LocationPicturePath) &&
                ev.LocationPictureChangedUnix.HasValue &&
                (!ev.LocationPictureLastDownloadedUnix.HasValue || ev.LocationPictureChangedUnix.Value > ev.LocationPictureLastDownloadedUnix.Value))            
            {
                var localPath = await FileService.DownloadPictureAsync(ImageBaseUrl + ev.LocationPicturePath, GetLocationPictureFilename(ev));
                if (localPath == null)
                {
                    return;
                }
                ev.LocationPictureLocalPath = localPath;
                ev.LocationPictureLastDownloadedUnix = ev.LocationPictureChangedUnix.Value;
            } else if (string.IsNullOrWhiteSpace(ev.LocationPicturePath))
            {
                ev.LocationPictureLocalPath = null;
            }
            await EventRepo.SaveAsync(ev);
        }

        /// <summary>
        /// The extension comes from the Logo field, with .jpg when that field is blank or
        /// Path.GetExtension throws. A Logo with no extension gives an empty extension, since
        /// GetExtension returns an empty string there. For example, Logo "a/b.png" with ID 3 and
        /// EventID 7 gives eventlogo_3_7_ plus five characters of a new GUID plus .png.
        /// </summary>
        private string GetLogoFilename(Event ev)
        {
            string extension = ".jpg";
            try
            {
                extension = !string.IsNullOrWhiteSpace(ev.Logo) ? Path.GetExtension(ev.Logo) : ".jpg";
            }
            catch
            {
            }
            return $"eventlogo_{ev.ID}_{ev.EventID}_{Guid.NewGuid().ToString().Substring(0, 5)}{extension}";
        }

        /// <summary>
        /// Builds the name the same way as GetLogoFilename, but takes the extension from
        /// SquareLogo.
        /// </summary>
        private string GetSquareLogoFilename(Event ev)
        {
            string extension = ".jpg";
            try
            {
                extension = !string.IsNullOrWhiteSpace(ev.SquareLogo) ? Path.GetExtension(ev.SquareLogo) : ".jpg";
            }
            catch
            {
            }
            return $"eventsquarelogo_{ev.ID}_{ev.EventID}_{Guid.NewGuid().ToString().Substring(0, 5)}{extension}";
        }

        /// <summary>
        /// Builds the name the same way as GetLogoFilename, but takes the extension from Map.
        /// </summary>
        private string GetMapFilename(Event ev)
        {
            string extension = ".jpg";
            try
            {
                extension = !string.IsNullOrWhiteSpace(ev.Map) ? Path.GetExtension(ev.Map) : ".jpg";
            }
            catch
            {
            }
            return $"eventmap_{ev.ID}_{ev.EventID}_{Guid.NewGuid().ToString().Substring(0, 5)}{extension}";
        }

        private string GetHtmlMapFilename(Event ev)
        {
            // The extension is always .html, with no lookup of the source name.
            string extension = ".html";            
            return $"eventhtmlmap_{ev.ID}_{ev.EventID}_{Guid.NewGuid().ToString().Substring(0, 5)}{extension}";
        }

        /// <summary>
        /// Gets a unique filename for the LocationPicture based on ev given
        /// </summary>
        /// <param name="ev">Event</param>
        /// <returns></returns>
        private string GetLocationPictureFilename(Event ev)
        {
            // Takes the extension from LocationPicture with the same .jpg fallback. The GUID part
            // keeps each name distinct between downloads.
            string extension = ".jpg";
            try
            {
                extension = !string.IsNullOrWhiteSpace(ev.LocationPicture) ? Path.GetExtension(ev.LocationPicture) : ".jpg";
            }
            catch { }
            return $"eventlocationimage_{ev.ID}_{ev.EventID}_{Guid.NewGuid().ToString().Substring(0, 5)}{extension}";
        }
    }
} // Namespace
