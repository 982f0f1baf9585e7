/*
 * Coordinates a full sync of the app's local data with the server. RunAsync first checks
 * connectivity, then the five-minute throttle in ShouldRun, then for a stored access token. It
 * then creates a service for each module and awaits them one after another, ANDing their results
 * into one success flag; user and event syncing must succeed first or it throws. It reports each
 * module to an optional DataServiceLogger. At the end it stores the app version and, on full
 * success, the server time fetched at the start as the user's LastSynced, which GetLastSyncAsync
 * reads back for the next run.
 */
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;

using System;
using System.Threading.Tasks;

namespace Conference.Shared.Services
{
    public class DataService
    {
        /// <summary>
        /// Handed to every service RunAsync creates, so all module syncs share this one
        /// connectivity instance.
        /// </summary>
        private IConnectivity connectivity;
        /// <summary>
        /// Passed only to ScheduleService, the one module sync here that takes it.
        /// </summary>
        private IReminderService reminderService;

        /// <summary>
        /// Optional; when null, Log skips the progress events.
        /// </summary>
        private DataServiceLogger logger;
        // ---------------------------------------------------------------------

        public DataService(DataServiceLogger logger, IConnectivity connectivity, IReminderService reminderService)
        {
            this.logger = logger;
            this.connectivity = connectivity;
            this.reminderService = reminderService;
        }
        // ---------------------------------------------------------------------

        public async Task<long?> GetLastSyncAsync()
        {
            // Reads the locally stored user through a fresh UserService and returns null when no
            // user is stored yet.
            UserService userService = new UserService(connectivity);
            User user = await userService.UserRepo.GetUserAsync();

            if (user == null)
            {
                return null;
            }

            return user.LastSynced;
        }
        // ---------------------------------------------------------------------

        public bool ShouldRun(long? lastSync = null)
        {
            // A null lastSync means never synced, so the sync always runs. Otherwise it is refused
            // within 300 seconds of the last sync: a sync 120 s ago gives false, one 400 s ago
            // gives true.
            if (lastSync != null)
            {
                DateTime lastSyncTime = DateTimeExtensions.FromUnixToDateTime((long)lastSync, true);

                double secondsSinceSync = (DateTime.UtcNow - lastSyncTime).TotalSeconds;
                if (secondsSinceSync < 300)
                {
                    return false;
                }
            }
            return true;
        }
        // ---------------------------------------------------------------------

        public async Task<SyncResult> RunAsync(long? lastSync = null, bool forceRun = false, bool skipFiles = false)
        {
            // Every early exit here returns Failed, the same value a failed sync returns, so
            // callers cannot tell offline, too soon or not signed in apart from a sync error.
            if (!connectivity.IsConnected)
            {
                return SyncResult.Failed;
            }

            // forceRun skips only the time throttle; connectivity and an access token are still
            // required.
            if (!forceRun && !ShouldRun(lastSync))
            {
                return SyncResult.Failed;
            }

            AuthService auth = new AuthService(connectivity);
            Auth authData = await auth.GetAuthDataAsync();
            // Without a non-blank access token no module is synced and nothing local changes.
            if (authData == null || String.IsNullOrWhiteSpace(authData.AccessToken))
            {
                return SyncResult.Failed;
            }

            // The server time is read before any module syncs, and this value, not the time at the
            // end, becomes LastSynced on full success.
            UserService userService = new UserService(connectivity);            

            // get server time
            long serverTime = await userService.GetServerTimeAsync();

            // send dirty data
            LogService logService = new LogService(connectivity);
            // Pending error logs are uploaded both before and after the module syncs, so entries
            // written during the sync are sent in the same run.
            await logService.SyncExceptionsAsync(lastSync);

            // ----------------------------------------------
            // sync user info with server
            Log(ModuleType.User);
            User user = await userService.SyncUserWithServerAsync();
            // User and event failures throw instead of returning Failed, so the caller must handle
            // exceptions; no LastSynced or version is written in that case.
            if (user == null)
            {
                throw new Exception("User syncing failed");
            }
            // restore last sync (to force full sync)
            string appVersion = "";
            appVersion = App.VersionCode;
            // When the stored LastVersion differs from this build's VersionCode, lastSync is
            // cleared, so every later module sync receives null; the new version is saved at the
            // end either way.
            if (appVersion != user.LastVersion)
            {
                lastSync = null;
            }


            // ----------------------------------------------
            // sync events with server
            Log(ModuleType.Event);
            EventService eventService = new EventService(connectivity);
            Event conf = await eventService.SyncEventWithServerAsync();
            if (conf == null)
            {
                throw new Exception("Event syncing failed");
            }

            // Each module's result is ANDed in, so one failure makes the run less than fully
            // successful while the remaining modules still run.
            bool syncWasSuccessful = true;

            // ----------------------------------------------
            // sync sponsor categories with server
            Log(ModuleType.Sponsor);
            // The same SponsorService serves both sponsor steps, and both are logged as
            // ModuleType.Sponsor.
            var sponsorService = new SponsorService(connectivity);
            bool sponsorCategorySyncWasSuccessful = await sponsorService.SyncSponsorCategoriesWithServerAsync(lastSync);
            syncWasSuccessful &= sponsorCategorySyncWasSuccessful;

            // ----------------------------------------------
            // sync sponsors with server
            Log(ModuleType.Sponsor);
            bool sponsorSyncWasSuccessful = await sponsorService.SyncSponsorsWithServerAsync(logger, lastSync, skipFiles);
            syncWasSuccessful &= sponsorSyncWasSuccessful;

            // ----------------------------------------------
            // sync delegates (speakers) with server
            Log(ModuleType.Speaker);
            // This DelegateService instance is reused for the delegate sync further down.
            var delegateService = new DelegateService(connectivity);
            bool speakerSyncWasSuccessful = await delegateService.SyncSpeakersWithServerAsync(logger, lastSync, skipFiles);
            syncWasSuccessful &= speakerSyncWasSuccessful;

            // ----------------------------------------------
            // sync streams with server
            Log(ModuleType.Stream);
            StreamService streamService = new StreamService(connectivity);
            bool streamSyncWasSuccessful = await streamService.SyncStreamsWithServerAsync(lastSync);
            syncWasSuccessful &= streamSyncWasSuccessful;

            // ----------------------------------------------
            // sync sessions with server
            Log(ModuleType.Session);
            var sessionService = new SessionService(connectivity);
            bool sessionSyncWasSuccessful = await sessionService.SyncSessionsWithServerAsync(lastSync);
            syncWasSuccessful &= sessionSyncWasSuccessful;

            // ----------------------------------------------
            // sync presentations with server
            Log(ModuleType.Presentation);
            var presentationService = new PresentationService(connectivity);
            bool presentationSyncWasSuccessful = await presentationService.SyncPresentationsWithServerAsync(lastSync);
            syncWasSuccessful &= presentationSyncWasSuccessful;

            // ----------------------------------------------
            // sync schedule with server
            Log(ModuleType.Schedule);
            ScheduleService scheduleService = new ScheduleService(connectivity, reminderService);
            bool scheduleSyncWasSuccessful = await scheduleService.SyncScheduleWithServerAsync(lastSync);
            syncWasSuccessful &= scheduleSyncWasSuccessful;

            // ----------------------------------------------
            // sync notes with server
            Log(ModuleType.Note);
            var noteService = new NoteService(connectivity);
            bool noteSyncWasSuccessful = await noteService.SyncNotesWithServerAsync(lastSync);
            syncWasSuccessful &= noteSyncWasSuccessful;

            // ----------------------------------------------
            // sync chat with server
            Log(ModuleType.Message);
            var messageService = new MessageService(connectivity);
            // Chat is synced without lastSync, so neither the throttle value nor the version reset
            // changes what it requests.
            bool chatSyncWasSuccessful = await messageService.SyncConversationsWithServerAsync();
            syncWasSuccessful &= chatSyncWasSuccessful;


            // Delegates, like speakers and sponsors, receive the logger and skipFiles, which the
            // other modules do not.
            Log(ModuleType.Delegate);
            bool delegateSyncWasSuccessful = await delegateService.SyncDelegatesWithServerAsync(logger, lastSync, skipFiles);
            syncWasSuccessful &= delegateSyncWasSuccessful;

            // The log module, tag and industry steps raise no Log event, so progress listeners see
            // Delegate as the last module.
            LogModuleService logModuleService = new LogModuleService(connectivity);
            bool logModuleStatus = await logModuleService.SyncWithServerAsync();
            syncWasSuccessful &= logModuleStatus;

            // ----------------------------------------------
            // sync tags with server
            var tagService = new TagService(connectivity);
            bool tagSyncWasSuccessful = await tagService.SyncTagsWithServerAsync(lastSync);
            syncWasSuccessful &= tagSyncWasSuccessful;

            // sync industry with server
            var industryService = new IndustryService(connectivity);
            bool industrySyncWasSuccessful = await industryService.SyncIndustriesWithServerAsync(lastSync);
            syncWasSuccessful &= industrySyncWasSuccessful;

            await logService.SyncExceptionsAsync(lastSync);

            // after finish then update last sync
            user = await userService.UserRepo.GetUserAsync();
            // The user is read again rather than reusing the one from the start, so the save below
            // starts from the currently stored record.
            if (user == null)
            {
                throw new Exception("User is in DataService End");
            }

            // LastVersion is stored even after a partial or failed module sync, so the
            // version-triggered reset happens on only one run per new build that gets this far.
            user.LastVersion = appVersion;
            if (syncWasSuccessful)
            {
                // Without full success LastSynced keeps its old value, so GetLastSyncAsync keeps
                // returning the previous successful sync time.
                user.LastSynced = serverTime;
            }
            await userService.UserRepo.SaveAsync(user);


            // after copy embedded documents
            var helps = new Repositories.HelpItemRepository();
            // Help items are seeded after the user is saved, whatever the module results were.
            await helps.Seed();

            if (syncWasSuccessful)
            {
                return SyncResult.FullSuccess;
            }
            // PartialSuccess needs the stream, session, presentation, sponsor category and sponsor
            // syncs. A failure in speakers, schedule, notes, chat, delegates, log modules, tags or
            // industries then only downgrades the result.
            if (presentationSyncWasSuccessful && sessionSyncWasSuccessful && streamSyncWasSuccessful && sponsorCategorySyncWasSuccessful && sponsorSyncWasSuccessful)
            {
                return SyncResult.PartialSuccess;
            }
            return SyncResult.Failed;
        }
        // ---------------------------------------------------------------------

        private void Log(ModuleType type)
        {
            // Progress reporting is optional; without a logger the module steps run silently.
            if (this.logger != null)
            {
                logger.Log(type);
            }
        }
        // ---------------------------------------------------------------------

    }
}
