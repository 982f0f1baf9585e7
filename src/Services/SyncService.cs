/*
 * Runs the app's data synchronization in the background, driven by intents whose action picks a
 * first-start, normal or forced run, or a stop. A lock-protected flag lets only one run proceed at
 * a time; the work runs on a thread-pool task that reads the user's last sync time, checks
 * connectivity, and lets DataService decide whether to run. Progress events from the shared
 * DataServiceLogger are turned into progress broadcasts, and an ongoing notification shows while a
 * run is active. Each run ends by broadcasting STOP_ACTION with error and first-start extras and
 * stopping the service, and OnDestroy then clears the notification and unsubscribes.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Conference.Helpers;
using Conference.Shared;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;

namespace Conference.Services
{
    /// <summary>
    /// The Service attribute makes the Android manifest declare this class, so intents can start
    /// it.
    /// </summary>
    [Service]
    public class SyncService : Service
    {
        /// <summary>
        /// Created once per service instance and passed to every DataService it builds, so that
        /// service's progress events reach the handlers attached in OnCreate.
        /// </summary>
        private DataServiceLogger dataServiceLogger;

        private NotificationManager notificationManager;
        private ConnectivityHelper connectivityHelper;
        /// <summary>
        /// Static, so the lock is shared by every instance; it guards the test-and-set of
        /// isSyncing.
        /// </summary>
        private static object _locker = new object();

        /// <summary>
        /// The tag and id pair identifies the sync notification for both Notify and Cancel.
        /// </summary>
        private const string SYNC_NOTIFICATION_TAG = "SyncNotification";
        private const int SYNC_NOTIFICATION_ID = 1;

        /// <summary>
        /// Intent actions accepted by OnStartCommand; STOP_ACTION is also the action of the
        /// completion broadcast.
        /// </summary>
        public const string FIRST_START_ACTION = "eu.dorvonix.MPE.Action.FirstStart";
        public const string START_ACTION = "eu.dorvonix.MPE.Action.Start";
        public const string STOP_ACTION = "eu.dorvonix.MPE.Action.Stop";
        public const string RUN_SYNCHRONIZATION_ACTION = "eu.dorvonix.Mpe.Action.RunSynchronization";

        /// <summary>
        /// Action of the broadcast carrying the current loading text.
        /// </summary>
        public const string UPDATE_PROGRESS_ACTION = "eu.dorvonix.UpdateProgres";

        /// <summary>
        /// Extra keys: progress text on progress broadcasts, and the error and first-start flags on
        /// the STOP_ACTION broadcast.
        /// </summary>
        public const string UPDATE_PROGRESS_TEXT = "UpdateProgressText";
        public const string END_WITH_ERROR = "EndWithError";
        public const string IS_FIRST_START = "IsFirstStart";

        private bool isSyncing;

        /// <summary>
        /// Handlers attached here are removed in OnDestroy.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            connectivityHelper = new ConnectivityHelper(this);

            notificationManager = (NotificationManager)GetSystemService(NotificationService);

            dataServiceLogger = new DataServiceLogger();
            dataServiceLogger.OnModuleSyncChanged += dataServiceLogger_OnModuleSyncChanged;
            dataServiceLogger.OnModuleSyncProgressChanged += dataServiceLogger_OnModuleSyncProgressChanged;
        }

        /// <summary>
        /// An intent with any other action starts nothing and the service keeps running.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Action == FIRST_START_ACTION)
            {
                StartSynchronization(true);
            }
            else if (intent.Action == RUN_SYNCHRONIZATION_ACTION)
            {
                // Only RUN_SYNCHRONIZATION_ACTION forces a run regardless of
                // DataService.ShouldRun.
                StartSynchronization(false, true);
            }
            else if (intent.Action == START_ACTION)
            {
                StartSynchronization(false);
            }
            else if (intent.Action == STOP_ACTION)
            {
                // Reports a stop without error and stops the service; a sync task that is still
                // running is not cancelled.
                StopService(false);
            }

            // NotSticky: if the process is killed, the system does not restart the service.
            return StartCommandResult.NotSticky;
        }

        private void StartSynchronization(bool isFirstStart, bool forceRun = false)
        {
            // Reads and sets the flag in one locked step, so of two requests arriving together
            // only the first runs. A second request, including its first-start flag, is dropped.
            bool wasSyncing;
            lock (_locker)
            {
                wasSyncing = isSyncing;
                isSyncing = true;
            }
            if (wasSyncing)
            {
                return;
            }

            // Runs off the main thread, where OnStartCommand is called.
            Task.Run(async () =>
            {
                // Stays Failed when ShouldRun declines to run, so a skipped run is also reported
                // as an error in the stop broadcast.
                var syncResult = SyncResult.Failed;
                try
                {
                    var reminderService = new ReminderService(this);
                    var userService = new UserService(connectivityHelper);
                    // Null when there is no stored user or no previous sync time; it is passed to
                    // both ShouldRun and RunAsync.
                    long? lastSynced = (await userService.UserRepo.GetUserAsync())?.LastSynced;
                    var dataService = new DataService(dataServiceLogger, connectivityHelper, reminderService);

                    //check connectivity
                    if (!connectivityHelper.IsConnected)
                        throw new NoInternetException();

                    //if needed run sync
                    if (forceRun || dataService.ShouldRun(lastSynced))
                    {
                        // The notification appears only when a run actually happens.
                        ShowSyncNotification();
                        syncResult = await dataService.RunAsync(lastSynced, forceRun: forceRun);
                    }
                }
                catch (Exception ex)
                {
                    syncResult = SyncResult.Failed;
                    // Covers the missing-connection exception as well as any failure during the
                    // run.
                    LogService.Error(this, ex);
                }
                finally
                {
                    // Cleared as soon as the sync work ends, before the first-start handling, so a
                    // new request may start while a logout is still in progress.
                    isSyncing = false;
                }

                //if sync executed properly (it does not matter if it was changed or not) set sync to true
                if (isFirstStart)
                {
                    // On a first start a failed or skipped sync logs the user out again on this
                    // device; any successful result, changed or not, marks the app as synced.
                    if (syncResult == SyncResult.Failed)
                    {
                        try
                        {
                            // The local logged-in flag is cleared before the remote logout, so the
                            // device stays logged out even if LogoutAsync throws.
                            LoginHelper.SetLoggedIn(this, false);
                            var authService = new AuthService(connectivityHelper);
                            await authService.LogoutAsync(true);
                        }
                        catch (Exception ex)
                        {
                            LogService.Error(this, ex);
                        }
                    }
                    else
                    {
                        LoginHelper.SetSynced(this, true);
                    }
                }

                // Called from the worker task.
                StopService(syncResult == SyncResult.Failed, isFirstStart);
            });
        }

        /// <summary>
        /// Tells listeners how the run ended, then stops the service, which leads to OnDestroy.
        /// </summary>
        private void StopService(bool wasError, bool isFirstStart = false)
        {
            var broadcast = new Intent(STOP_ACTION);
            broadcast.PutExtra(END_WITH_ERROR, wasError);
            broadcast.PutExtra(IS_FIRST_START, isFirstStart);
            SendBroadcast(broadcast);
            // StopSelf without a start id stops the service even if later start requests arrived.
            StopSelf();
        }

        public override void OnDestroy()
        {
            // Ongoing notifications cannot be swiped away, so the service removes it itself.
            HideSyncNotification();

            dataServiceLogger.OnModuleSyncChanged -= dataServiceLogger_OnModuleSyncChanged;
            dataServiceLogger.OnModuleSyncProgressChanged -= dataServiceLogger_OnModuleSyncProgressChanged;

            base.OnDestroy();
        }

        void ShowSyncNotification()
        {
            var builder = new NotificationCompat.Builder(this);
            builder.SetColor(Resources.GetColor(Resource.Color.md_orange_50));
            builder.SetSmallIcon(Resource.Drawable.ic_stat_cached);
            builder.SetContentTitle(GetString(Resource.String.sync_notification_title));
            builder.SetContentText(GetString(Resource.String.sync_notification_text));
            builder.SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis());
            builder.SetOngoing(true);
            builder.SetTicker(GetString(Resource.String.sync_notification_text));

            // Zero max and progress with indeterminate set shows a continuously moving bar.
            builder.SetProgress(0, 0, true);

            // Reusing the same tag and id replaces any existing sync notification instead of
            // adding another.
            notificationManager.Notify(SYNC_NOTIFICATION_TAG, SYNC_NOTIFICATION_ID, builder.Build());
        }

        void HideSyncNotification()
        {
            notificationManager.Cancel(SYNC_NOTIFICATION_TAG, SYNC_NOTIFICATION_ID);
        }


        /// <summary>
        /// Returning null means the service can only be started, not bound.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        void dataServiceLogger_OnModuleSyncProgressChanged(ModuleType type, int current, int total)
        {
            ShowLoadingInfo(type, current, total);
        }

        void dataServiceLogger_OnModuleSyncChanged(ModuleType type)
        {
            ShowLoadingInfo(type);
        }

        /// <summary>
        /// Turns a module and optional counts into loading text, such as the module's loading label
        /// followed by " (3/10)", and broadcasts it. Module types not listed leave the label empty.
        /// </summary>
        private void ShowLoadingInfo(ModuleType type, int current = 0, int total = 0)
        {
            string name = string.Empty;
            switch (type)
            {
                case ModuleType.User: name = GetString(Resource.String.loading_users); break;
                case ModuleType.Event: name = GetString(Resource.String.loading_event); break;
                case ModuleType.Sponsor: name = GetString(Resource.String.loading_sponsors); break;
                case ModuleType.Speaker: name = GetString(Resource.String.loading_speakers); break;
                case ModuleType.Stream: name = GetString(Resource.String.loading_streams); break;
                case ModuleType.Session: name = GetString(Resource.String.loading_sessions); break;
                case ModuleType.Presentation: name = GetString(Resource.String.loading_presentations); break;
                case ModuleType.Schedule: name = GetString(Resource.String.loading_schedules); break;
                case ModuleType.Note: name = GetString(Resource.String.loading_notes); break;
                case ModuleType.Message: name = GetString(Resource.String.loading_messages); break;
                case ModuleType.Delegate: name = GetString(Resource.String.loading_delegates); break;
            }

            string countSuffix = string.Empty;
            // The count is added only when total is non-zero and current is not past total, so
            // module-change events, which pass 0/0, show only the label.
            if (current <= total && total != 0)
            {
                countSuffix = string.Format(" ({0}/{1})", current, total);
            }

            var broadcast = new Intent(UPDATE_PROGRESS_ACTION);
            broadcast.PutExtra(UPDATE_PROGRESS_TEXT, name + countSuffix);
            SendBroadcast(broadcast);

        }

    }
}
