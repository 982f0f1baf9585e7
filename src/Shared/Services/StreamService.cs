/*
 * Downloads conference streams from the server and reconciles them into the local stream
 * repository. The sync method first checks connectivity. It then sets a static flag under a lock,
 * so overlapping calls return false instead of running together. It fetches the server list,
 * optionally filtered by a last-sync timestamp, and updates or deletes local rows before saving
 * the remaining server streams as new. Any exception is logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Repositories;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class StreamService
    {
        #region constructor

        /// <summary>
        /// Builds a fresh StreamRepository; the other constructor accepts one supplied by the
        /// caller.
        /// </summary>
        public StreamService(IConnectivity connectivityManager)
            : this(connectivityManager, new StreamRepository())
        {
        }

        public StreamService(IConnectivity connectivityManager, StreamRepository streamRepo)
        {
            this.connectivityManager = connectivityManager;
            StreamRepo = streamRepo;
        }

        #endregion

        #region constants

        public const string TAG = "coStreamService";

        public const string URL_STREAM = "https://api.app.example//api/conference/stream";

        #endregion

        #region services

        public async Task<bool> SyncStreamsWithServerAsync(long? lastSync = null)
        {
            if (!connectivityManager.IsConnected)
            {
                return false;
            }
            // Test and set happen together under the lock, so of two simultaneous callers only one
            // proceeds and the other returns false without waiting.
            lock (syncLocker)
            {
                if (isSyncing)
                {
                    return false;
                }
                isSyncing = true;
            }

            try
            {
                List<Model.Stream> serverStreams;
                using (ApiClient client = new ApiClient(connectivityManager))
                {
                    string url = URL_STREAM;
                    if (lastSync.HasValue)
                    {
                        url += $"?lastChange={lastSync.Value}";
                    }
                    serverStreams = await client.GetAsync<List<Model.Stream>>(url, true, false);
                }
                
                var localStreams = await StreamRepo.GetItemsAsync();
                foreach (var item in localStreams)
                {
                    // Each matched server item is removed from serverStreams, so the later loop
                    // only saves streams not already stored. Example: server {1,2,3}, local {1,4}
                    // gives 1 updated, 2 and 3 added, and 4 deleted only on a full sync.
                    var update = serverStreams.Where(x => x.StreamID == item.StreamID).FirstOrDefault();
                    if (update != null)
                    {
                        item.IsDirty = false;
                        item.Title = update.Title;
                        item.Color = update.Color;
                        item.RecordOrder = update.RecordOrder;
                        serverStreams.Remove(update);
                        await StreamRepo.SaveAsync(item);
                    }
                    else if (!lastSync.HasValue)
                    {
                        // Deletion happens only without lastSync; with a timestamp, a stream
                        // absent from the response is kept.
                        await StreamRepo.DeleteAsync(item.ID);
                    }
                }
                foreach (var item in serverStreams)
                {
                    item.IsDirty = false;
                    await StreamRepo.SaveAsync(item);
                }
                
                return true;
            }
            catch (Exception e)
            {
                LogService.Error(this, e);
                return false;
            }
            finally
            {
                // Cleared in finally so a failed or thrown sync does not block later calls.
                isSyncing = false;
            }
        }
        /// <summary>
        /// Static, so the guard is shared by every StreamService instance.
        /// </summary>
        private static object syncLocker = new object();
        private static bool isSyncing = false;

        #endregion

        #region properties

        private IConnectivity connectivityManager;
        public StreamRepository StreamRepo { get; set; }
        
        #endregion
    }
}
