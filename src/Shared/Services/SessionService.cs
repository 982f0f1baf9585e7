/*
 * Merges the server's session list into the local SessionRepository, either in full or only for
 * changes since a timestamp. A static flag, set under a lock, lets only one sync run at a time
 * across all instances. Server rows update matching local rows or are inserted, and a full sync
 * also deletes local rows the server no longer lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class SessionService
    {
        public SessionRepository SessionRepo { get; set; }

        public const string TAG = "coSessionService";

        public const string URL_SESSION = Infrastructure.AppConstants.ConferenceEndpoint + "session";

        IConnectivity connectivityManager;

        public SessionService(IConnectivity connectivityManager) : this(connectivityManager, new SessionRepository())
        {
        }

        public SessionService(IConnectivity connectivityManager, SessionRepository sessionRepo )
        {
            this.connectivityManager = connectivityManager;
            SessionRepo = sessionRepo;
        }


        /// <summary>
        /// Both this lock and isSyncing are static, so they serialise syncs for the whole process,
        /// not per service.
        /// </summary>
        static object syncLocker = new object();

        static bool isSyncing = false;
        public async Task<bool> SyncSessionsWithServerAsync(long? lastSync = null)
        {
            
            if (!connectivityManager.IsConnected)
            {
                return false;
            }
            // Checking and setting the flag under the lock stops two callers from both seeing
            // false. This early return happens before the try, so finally does not clear a flag
            // this caller never set.
            lock (syncLocker)
            {
                if (isSyncing)
                    return false;

                isSyncing = true;
            }

            try
            {

                    List<Session> serverSessions = null;

                    using (var client = new ApiClient(connectivityManager))
                    {
                        string url = URL_SESSION;

                        if (lastSync != null)
                            url += string.Format("?lastChange={0}", lastSync.Value);

                        serverSessions = await client.GetAsync<List<Session>>(url,requiresUserAuth: true, forceRefresh: true);
                    }

                    var sessions = await SessionRepo.GetItemsAsync();

                    foreach (var session in sessions)
                    {

                        // Rows match by SessionID, and only Title, Color, RecordOrder and StreamID
                        // are copied over. Removing the matched entry leaves the later loop with
                        // only new sessions.
                        var serverSession = serverSessions.Where(x => x.SessionID == session.SessionID).FirstOrDefault();
                        if (serverSession != null)
                        {
                            session.IsDirty = false;
                            session.Title = serverSession.Title;
                            session.Color = serverSession.Color;
                            session.RecordOrder = serverSession.RecordOrder;
                            session.StreamID = serverSession.StreamID;
                            serverSessions.Remove(serverSession);
                            await SessionRepo.SaveAsync(session);
                        }
                        else
                        {
                            // Example of a full sync: local 1 and 2 against server 2 and 3 deletes
                            // 1, updates 2 and inserts 3. With lastSync set, an unlisted local row
                            // is kept.
                            if (lastSync == null)
                            {
                                await SessionRepo.DeleteAsync(session.ID);
                            }
                        }
                    }

                    foreach (var item in serverSessions)
                    {
                        item.IsDirty = false;
                        await SessionRepo.SaveAsync(item);
                    }

                return true;
            }
            catch (System.Exception ex)
            {
                LogService.Error(this, ex);
                return false;
            }
            finally
            {
                // Runs after success or exception, so the next call can sync again.
                isSyncing = false;
            }
        }
    }
}
