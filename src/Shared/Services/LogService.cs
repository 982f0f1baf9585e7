/*
 * Records errors and warnings to the console, the Android log and a local log table, and uploads
 * stored errors to the server. Static methods work through a single instance created in the static
 * constructor, which owns the LogRepository. Error also reports exceptions to App Center Crashes,
 * but skips cancellations, NoInternetException and WebException. Instances built with an
 * IConnectivity run SyncExceptionsAsync, which allows one sync at a time, posts every dirty error
 * entry in one request, marks them clean and then deletes clean entries.
 */
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using Conference.Shared.Repositories;

using Microsoft.AppCenter.Crashes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class LogService
    {
        public const string TAG = "coLogService";

        public const string URL_LOG = "https://api.sample.example//api/usersystem/log";
        // ---------------------------------------------------------------------

        private static object syncLocker = new object();
        /// <summary>
        /// Static, so it is shared by all instances; two LogService objects still cannot sync at
        /// once, and syncLocker guards its check-and-set.
        /// </summary>
        private static bool isSyncing = false;
        private LogRepository logRepo;
        /// <summary>
        /// Null for instances made with the parameterless constructor, including the static one, so
        /// those cannot sync.
        /// </summary>
        private IConnectivity connectivityManager;

        // ---------------------------------------------------------------------

        protected static LogService me = null;

        /// <summary>
        /// Runs once before any static member is used, so me is set before Error, Warning, Insert
        /// and the table methods reach its logRepo.
        /// </summary>
        static LogService()
        {
            me = new LogService();
        }
        // ---------------------------------------------------------------------      

        public LogService()
        {
            logRepo = new LogRepository();
        }
        // ---------------------------------------------------------------------

        public LogService(IConnectivity connectivityManager)
        {
            logRepo = new LogRepository();
            this.connectivityManager = connectivityManager;
        }
        // ---------------------------------------------------------------------

        private static string GetTag(object obj)
        {
            string tag = null;
            try
            {
                // A string argument is used as the tag itself and any other object gives its type
                // name. A null object throws inside the try and, like a blank string, falls back
                // to "LogService".
                if (obj is string)
                {
                    tag = obj as string;
                }
                else
                {
                    tag = obj.GetType().Name;
                }
            }
            catch
            {
            }

            if (string.IsNullOrWhiteSpace(tag))
            {
                tag = "LogService";
            }

            return tag;
        }
        // ---------------------------------------------------------------------

        public static void Error(object obj, Exception ex)
        {
            // Cancellations, NoInternetException and WebException are dropped entirely: not
            // tracked, printed or stored. Derived types are dropped too, since as also matches
            // subclasses.
            if(ex as OperationCanceledException!= null)
            {   
                return;
            }

            if (ex as NoInternetException != null)
            {
                return;
            }

            if (ex as System.Net.WebException!= null)
            {
                return;
            }

            // Each reported error carries the tag as a Tag property.
            Crashes.TrackError(ex, new Dictionary<string, string> { { "Tag", GetTag(obj) } });
            
            string msg = GetExceptionMessages(ex);
                        
            // The joined message chain becomes the stored message and the stack trace becomes the
            // description.
            Error(obj, msg, ex.StackTrace);
        }
        // ---------------------------------------------------------------------

        public static void Error(object obj, string message, string description = null)
        {
            // Blank messages are replaced with a fixed text so a stored entry never has an empty
            // message.
            if (string.IsNullOrWhiteSpace(message))
            {
                message = "empty message - by conference";
            }

            string tag = GetTag(obj);

            // Console and Android logging sit in their own try so a failure there still lets the
            // entry be stored.
            try
            {
                WriteToConsole(tag, message, description);
                Android.Util.Log.Error(tag, message);
            }
            catch
            {
            }

            try
            {
                var log = new Model.Log();
                log.Message = message;
                log.Description = description;
                log.DateUnix = DateTime.Now.FromLocalTimeToUnixTime(true);
                log.ApiVersion = App.Version;
                log.AppVersion = App.VersionName;
                log.BuildVersion = App.VersionCode;
                log.Type = LogEnum.Error;
                log.Tag = tag;
                // IsDirty marks the entry for upload by the next SendDirtyAsync.
                log.IsDirty = true;

                // The insert is started and not awaited, so Error returns before the entry is
                // written.
                me.logRepo.InsertAsync(log).Forget();
            }
            catch
            {
            }
        }
        // ---------------------------------------------------------------------

        public static void Error(string tag, string message, DateTime date)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                message = "empty message - by conference";
            }

            try
            {
                WriteToConsole(tag, message);
                Android.Util.Log.Error(tag, message);
            }
            catch
            {
            }

            try
            {
                var log = new Model.Log();
                log.Message = message;
                // Unlike the other overload, the timestamp comes from the caller's date, and no
                // description is stored.
                log.DateUnix = date.FromLocalTimeToUnixTime(true);
                log.ApiVersion = App.Version;
                log.AppVersion = App.VersionName;
                log.BuildVersion = App.VersionCode;
                log.Type = LogEnum.Error;
                log.Tag = tag;
                log.IsDirty = true;

                me.logRepo.InsertAsync(log).Forget();
            }
            catch
            {
            }
        }
        // ---------------------------------------------------------------------

        public static void Info(object obj, string message)
        {

        }

        public static void Warning(object obj, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                message = "empty message - by conference";
            }

            string tag = GetTag(obj);

            try
            {
                WriteToConsole(tag, message);
                Android.Util.Log.Debug(tag, message);
            }
            catch
            {
            }

            try
            {
                Android.Util.Log.Debug(tag, message);
                var log = new Model.Log();
                // Warnings store the tag as Message and the text as Description, and set no
                // version fields. They are typed Warning, so SendDirtyAsync never uploads them.
                log.Message = tag;
                log.Description = message;
                log.DateUnix = DateTime.Now.FromLocalTimeToUnixTime(true);
                log.Type = LogEnum.Warning;

                me.logRepo.InsertAsync(log).Forget();
            }
            catch(Exception ex)
            {
                // A failure here is reported only to the console and Android log, so logging a
                // warning never calls back into Error.
                WriteToConsole(tag, ex.Message);
                Android.Util.Log.Error(TAG, ex.Message);
            }
        }
        // ---------------------------------------------------------------------

        public static async Task<IEnumerable<Model.Log>> GetItemsAsync()
        {
            return await me.logRepo.GetItemsAsync();
        }
        // ---------------------------------------------------------------------

        public static async Task ClearTableAsync()
        {
            await me.logRepo.ClearTableAsync();
        }
        // ---------------------------------------------------------------------

        public static void Insert(Model.Log item)
        {
            try
            {
                me.logRepo.InsertAsync(item).Forget();
            }
            catch (Exception ex)
            {
                WriteToConsole(TAG, ex.Message);
            }
        }

        // ---------------------------------------------------------------------

        public async Task SyncExceptionsAsync(long? lastSync = null)
        {
            // Only instances created with an IConnectivity can sync; the others print a message
            // and stop.
            if (connectivityManager == null)
            {
                WriteToConsole(TAG, "connectivityManager is null");
                return;
            }
            if (!connectivityManager.IsConnected)
            {
                return;
            }

            // The lock makes the test and set of isSyncing one step, so a second concurrent call
            // returns at once instead of uploading the same entries twice.
            lock (syncLocker)
            {
                if (isSyncing)
                {
                    return;
                }
                isSyncing = true;
            }

            try
            {
                // Connectivity is checked again after claiming the flag; returning here still
                // clears the flag in finally.
                if (!connectivityManager.IsConnected)
                {
                    return;
                }

                // send dirty logs to server
                await SendDirtyAsync();

                // remove older logs
                await CleanupAsync();

                return;
            }
            catch (Exception ex)
            {
                // Failures are logged through Error with TAG as the tag and not rethrown, so
                // DataService's sync carries on.
                LogService.Error(TAG, ex);
                return;
            }
            finally
            {
                // Reset in finally so an exception or early return does not leave later syncs
                // blocked.
                isSyncing = false;
            }
        }
        // ---------------------------------------------------------------------

        private async Task<bool> SendDirtyAsync()
        {
            List<Model.Log> items = await logRepo.GetItemsAsync();
            // Only error entries still marked dirty are sent; warnings stay local.
            List<Model.Log> sendData = items.Where(x => x.Type == LogEnum.Error && x.IsDirty).ToList();

            if (sendData.Count > 0)
            {
                using (ApiClient client = new ApiClient(connectivityManager))
                {
                    try
                    {
                        // All pending entries go in one POST. If it throws, false is returned and
                        // none are marked clean, so they are sent again next time.
                        await client.PostAsync<List<Model.Log>>(URL_LOG, sendData);
                    }
                    catch(Exception)
                    {
                        return false;
                    }
                }

                // make them not-dirty
                foreach (var log in sendData)
                {
                    // Entries are marked clean and saved one by one, only after the upload has
                    // succeeded.
                    log.IsDirty = false;
                    await logRepo.UpdateAsync(log);
                }
            }
            return true;
        }
        // ---------------------------------------------------------------------

        private async Task CleanupAsync()
        {            
            // Deletes every entry stamped before now except those still waiting for upload, so
            // logs whose upload failed are sent again next time.
            var oldItems = (await logRepo.GetItemsAsync()).Where(x => !x.IsDirty && x.DateUnix < DateTime.Now.FromLocalTimeToUnixTime(true)).ToList();
            foreach (var item in oldItems)
            {
                // Entries are deleted by ID one at a time.
                await logRepo.DeleteAsync(item.ID);
            }
        }
        // ---------------------------------------------------------------------

        private static string GetExceptionMessages(Exception e, string msgs = "")
        {
            // Joins the message of an exception and of each inner exception: an outer "A" wrapping
            // "B" gives "A\r\nInnerException: B". A null exception gives "empty message".
            if (e == null)
            {
                return "empty message";
            }

            // A non-empty msgs replaces e.Message for this level only; the recursive call passes
            // none, so each inner level uses its own Message.
            if (msgs == "")
            {
                msgs = e.Message;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(msgs);

            if (e.InnerException != null)
            {
                sb.Append("\r\nInnerException: " + GetExceptionMessages(e.InnerException));
            }

            return sb.ToString();
        }
        // ---------------------------------------------------------------------

        private static void WriteToConsole(string tag, string message, string description = null)
        {
            // Example: tag "Sync", message "failed" and description "x" print "Sync - failed (x)";
            // a blank description adds nothing.
            string msg = string.Format("{0} - {1}", tag, message);
            if (!string.IsNullOrWhiteSpace(description))
            {
                msg += string.Format(" ({0})", description);
            }
            Console.WriteLine(msg);
        }
        // ---------------------------------------------------------------------
    }

}
