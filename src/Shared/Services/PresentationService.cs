/*
 * Loads conference presentations from local repositories and joins in each one's session, schedule
 * flag and speaker names. It can arrange them into agenda blocks, either split by session or one
 * block per session sorted by stream, and it pulls presentation changes from a remote API into the
 * local store. Read methods fetch whole tables from each repository and match them in memory with
 * LINQ. The grouping methods expect presentations whose Session was filled in by one of the
 * loaders. Sync uses a static flag shared by every instance, so a call made while another sync is
 * running returns false at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.ViewModel;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class PresentationService
    {
        public const string TAG = "coPresentationService";
        /// <summary>
        /// Static, so the lock and the flag below apply to all instances in the process, not to one
        /// service object.
        /// </summary>
        private static object syncLocker = new object();
        private static bool isSyncing = false;

        /// <summary>
        /// Used to skip sync when offline and handed to every ApiClient this class creates.
        /// </summary>
        private IConnectivity connectivityManager;

        public PresentationRepository PresentationRepo { get; set; }
        public PresentationDelegateRepository PresentationDelegateRepo { get; set; }
        EventRepository EventRepo { get; set; }
        SessionRepository SessionRepo { get; set; }
        StreamRepository StreamRepo { get; set; }
        SponsorRepository SponsorRepo { get; set; }
        SponsorSessionRepository SponsorSessionRepo { get; set; }
        ScheduleRepository ScheduleRepo { get; set; }
        DelegateRepository DelegateRepo { get; set; }

        public const string URL_PRESENTATION = "https://api.agenda.example//api/conference/presentation";

        /// <summary>
        /// Builds a new instance of each repository. The second constructor lets callers supply
        /// their own.
        /// </summary>
        public PresentationService(IConnectivity connectivityManager) : this(connectivityManager, new PresentationRepository(), new PresentationDelegateRepository(), new EventRepository(), new SessionRepository(), new StreamRepository(), new SponsorRepository(), new SponsorSessionRepository(), new ScheduleRepository(), new DelegateRepository())
        {
        }

        public PresentationService(IConnectivity connectivityManager, PresentationRepository presentationRepo, PresentationDelegateRepository presentationDelegateRepo, EventRepository eventRepo, SessionRepository sessionRepo, StreamRepository streamRepo, SponsorRepository sponsorRepo, SponsorSessionRepository sponsorSessionRepo, ScheduleRepository scheduleRepo, DelegateRepository delegateRepo)
        {
            this.connectivityManager = connectivityManager;

            PresentationRepo = presentationRepo;
            PresentationDelegateRepo = presentationDelegateRepo;
            EventRepo = eventRepo;
            SessionRepo = sessionRepo;
            StreamRepo = streamRepo;
            SponsorRepo = sponsorRepo;
            SponsorSessionRepo = sponsorSessionRepo;
            ScheduleRepo = scheduleRepo;
            DelegateRepo = delegateRepo;
        }

        /// <summary>
        /// Returns presentations whose EventDay equals selectedDay exactly and whose
        /// network-opportunity flag matches. Each one gets its Session, IsScheduled and a
        /// comma-joined Speaker string, and the result is sorted by StartDateUnix. Every table is
        /// read once before the loop, so the matching costs no further repository calls.
        /// </summary>
        public async Task<List<Presentation>> GetPresentationsAsync(int selectedDay, bool isNetworkOpportunity)
        {
            var presentationList = await PresentationRepo.GetItemsAsync();
            var presentations = presentationList.Where(x => x.EventDay == selectedDay && x.IsNetworkOpportunity == isNetworkOpportunity).ToList();

            var presentationDelegates = await PresentationDelegateRepo.GetItemsAsync();
            var speakers = await DelegateRepo.GetSpeakersAsync();
            var sessions = await SessionRepo.GetItemsAsync();
            var scheduleItems = await ScheduleRepo.GetItemsAsync();

            foreach (var item in presentations)
            {
                // Null when no session has this SessionID. The grouping methods then give the item
                // an empty Session key.
                item.Session = sessions.Where(x => x.SessionID == item.SessionID).FirstOrDefault();
                // True when any schedule entry has a non-null PresentationID equal to this
                // presentation's.
                item.IsScheduled = scheduleItems.Where(x => (x.PresentationID != null && x.PresentationID.Value == item.PresentationID)).Any();
                item.Speaker = GetSpeakers(item, presentationDelegates, speakers);
            }

            return presentations.OrderBy(x => x.StartDateUnix).ToList();
        }

        /// <summary>
        /// Lists the presentation's main delegate first, then each delegate linked through the
        /// presentation-delegate table, with one repository call per linked ID. IDs the delegate
        /// repository cannot find are skipped. Nothing removes duplicates, so a main delegate that
        /// is also linked appears twice.
        /// </summary>
        public async Task<List<Model.Delegate>> GetSpeakersAsync(Presentation presentation)
        {
            var linkedDelegateIDs = await PresentationDelegateRepo.GetByPresentationIdAsync(presentation.PresentationID);
            var delegates = new List<Model.Delegate>();
            var del = await DelegateRepo.GetByDelegateIdAsync(presentation.DelegateID);
            if (del != null) delegates.Add(del);
            foreach (var item in linkedDelegateIDs)
            {
                var linkedDelegate =  await DelegateRepo.GetByDelegateIdAsync(item);
                if (linkedDelegate != null) delegates.Add(linkedDelegate);
            }
            return delegates;
        }

        /// <summary>
        /// Joins speaker names into one string from lists already in memory. Only delegates in the
        /// speakers list count. Example: main delegate A and links to B and C give "A, B, C". If A
        /// is not in the list, the result is "B, C". If no one matches, the result is null.
        /// </summary>
        private string GetSpeakers(Conference.Shared.Model.Presentation item, List<PresentationDelegate> presentationDelegates, List<Conference.Shared.Model.Delegate> speakers)
        {
            string speakerName = null;
            var speaker = speakers.Where(x => x.DelegateID == item.DelegateID).FirstOrDefault();
            if (speaker != null) speakerName = speaker.FullName;
            foreach (var del in presentationDelegates.Where(x => x.PresentationID == item.PresentationID).ToList())
            {
                speaker = speakers.Where(x => x.DelegateID == del.DelegateID).FirstOrDefault();
                if (speaker != null)
                {
                    // The first name found is added with no separator. Appending to a null string
                    // yields just that name.
                    if (string.IsNullOrWhiteSpace(speakerName))
                        speakerName += speaker.FullName;
                    else
                        speakerName += ", " + speaker.FullName;
                }
            }
            return speakerName;
        }

        /// <summary>
        /// Builds agenda blocks per session, splitting a session's presentations wherever something
        /// else happens between them. Example: session S has talks at 9:00–9:30 and 10:00–10:30. If
        /// another session's talk starts at 9:40, the result is two blocks, 9:00–9:30 and
        /// 10:00–10:30. Otherwise it is one block, 9:00–10:30. A null list throws, and an empty
        /// list returns an empty result before any repository is read.
        /// </summary>
        public async Task<List<AgendaSessionViewModel>> GetGroupedPresentationsBySessionAsync(List<Presentation> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            var sessionList = new List<AgendaSessionViewModel>();
            if (items.Count == 0)
            {
                return sessionList;
            }

            var sponsors = await SponsorRepo.GetItemsAsync();
            var streams = await StreamRepo.GetItemsAsync();
            var sponsorSessions = await SponsorSessionRepo.GetItemsAsync();
            // Grouping is by the Session object itself, so items must carry the same Session
            // instance (as the presentation loaders set it). A presentation without a session,
            // such as a break, forms a block of its own under an empty session.
            var groupedBySession = items.GroupBy(x => x.Session ?? new Session()).ToList();
            foreach (var group in groupedBySession)
            {
                // Reset for each group. A null previous marks the first presentation of the group.
                AgendaSessionViewModel session = null;
                Presentation previous = null;
                // Walks the group in start order. Each item either opens a block or extends the
                // current one.
                foreach (var item in group.OrderBy(x => x.StartDateUnix).ToList())
                {
                    if (previous == null) // first presentation in session
                    {
                        // StreamTitle is null when the session has no stream. SponsorTitle is
                        // filled in only if a sponsor-session link exists for this SessionID.
                        session = new AgendaSessionViewModel()
                        {
                            Start = item.StartDateEventLocal,
                            End = item.EndDateEventLocal,
                            SessionID = item.SessionID,
                            SessionTitle = group.Key.Title,
                            StreamTitle = group.Key.StreamID == null ? null : streams.Where(x => x.StreamID == group.Key.StreamID.Value).Select(x => x.Title).FirstOrDefault(),
                            SessionColor = group.Key.Color,
                            StreamID = group.Key.StreamID
                        };
                        var sponsorSession = sponsorSessions.Where(x => x.SessionID == item.SessionID).FirstOrDefault();
                        if (sponsorSession != null)
                        {
                            session.SponsorTitle = sponsors.Where(x => x.SponsorID == sponsorSession.SponsorID).Select(x => x.Title).FirstOrDefault();
                        }
                        session.Presentations.Add(item.PresentationID);
                    } // another session's presentation or a break lies between previous and this one
                    else if (items.Where(x => x.SessionID != group.Key.SessionID && ((previous.EndDateEventLocal < x.StartDateEventLocal && x.StartDateEventLocal < item.StartDateEventLocal) || (x.IsBreak && previous.EndDateEventLocal <= x.StartDateEventLocal && x.StartDateEventLocal <= item.StartDateEventLocal))).Any())
                    {
                        // Stores the finished block before starting a new one for this item, with
                        // the same session details.
                        sessionList.Add(session);
                        session = new AgendaSessionViewModel()
                        {
                            Start = item.StartDateEventLocal,
                            End = item.EndDateEventLocal,
                            SessionID = item.SessionID,
                            SessionTitle = group.Key.Title,
                            StreamTitle = group.Key.StreamID == null ? null : streams.Where(x => x.StreamID == group.Key.StreamID.Value).Select(x => x.Title).FirstOrDefault(),
                            SessionColor = group.Key.Color,
                            StreamID = group.Key.StreamID
                        };
                        var sponsorSession = sponsorSessions.Where(x => x.SessionID == item.SessionID).FirstOrDefault();
                        if (sponsorSession != null)
                        {
                            session.SponsorTitle = sponsors.Where(x => x.SponsorID == sponsorSession.SponsorID).Select(x => x.Title).FirstOrDefault();
                        }
                        session.Presentations.Add(item.PresentationID);
                    }
                    else // same session continues
                    {
                        // Extends the open block to this item's end.
                        session.End = item.EndDateEventLocal;
                        session.Presentations.Add(item.PresentationID);
                    }

                    // Compares against the group's last element in the order of items. This
                    // matches the last item walked when items arrive sorted by StartDateUnix, as
                    // both loaders return them. That is the only place the final open block is
                    // added to the list.
                    if (group.Last() == item)
                    {
                        session.End = item.EndDateEventLocal;
                        sessionList.Add(session);
                    }
                    previous = item;
                }

            }

            // Blocks from all sessions are merged and sorted by local start time.
            return sessionList.OrderBy(x => x.Start).ToList();
        }

        /// <summary>
        /// Loads the presentations whose IDs are in the array and fills them in the same way as the
        /// day-based loader. IDs not found are ignored. A repeated ID still yields one item, and
        /// the array's order has no effect because the result is sorted by StartDateUnix.
        /// </summary>
        public async Task<List<Presentation>> GetPresentationsAsync(int[] presentations)
        {
            var presentationList = await PresentationRepo.GetItemsAsync();
            var items = presentationList.Where(x => presentations.Contains(x.PresentationID)).ToList();
            var sessions = await SessionRepo.GetItemsAsync();
            var schedule = await ScheduleRepo.GetItemsAsync();
            var presentationDelegates = await PresentationDelegateRepo.GetItemsAsync();
            var speakers = await DelegateRepo.GetSpeakersAsync();

            foreach (var item in items)
            {
                item.Session = sessions.Where(x => x.SessionID == item.SessionID).FirstOrDefault();
                item.IsScheduled = schedule.Where(x => (x.PresentationID != null && x.PresentationID.Value == item.PresentationID)).Any();
                item.Speaker = GetSpeakers(item, presentationDelegates, speakers);
            }

            return items.OrderBy(x => x.StartDateUnix).ToList();
        }

        /// <summary>
        /// Makes one block per session with no splitting. Start comes from the earliest-starting
        /// item. End comes from the end of the latest-starting item, which is not necessarily the
        /// latest end. Blocks are sorted by StreamID, where null sorts first, then by Start, and
        /// the first block of each stream is flagged. A null list throws, and an empty list returns
        /// an empty result.
        /// </summary>
        public async Task<List<AgendaSessionViewModel>> GetGroupedPresentationsByStreamsAsync(List<Presentation> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            var sessionList = new List<AgendaSessionViewModel>();
            if (items.Count == 0)
            {
                return sessionList;
            }

            var sponsors = await SponsorRepo.GetItemsAsync();
            var streams = await StreamRepo.GetItemsAsync();
            var groupedBySession = items.GroupBy(x => x.Session ?? new Session()).ToList();
            var sponsorSessions = await SponsorSessionRepo.GetItemsAsync();
            foreach (var group in groupedBySession)
            {
                var ordered = group.OrderBy(x => x.StartDateUnix).ToList();
                var first = ordered.First();
                var last = ordered.Last();

                var session = new AgendaSessionViewModel()
                {
                    Start = first.StartDateEventLocal,
                    End = last.EndDateEventLocal,
                    SessionID = first.SessionID,
                    SessionTitle = group.Key.Title,
                    StreamTitle = group.Key.StreamID == null ? null : streams.Where(x => x.StreamID == group.Key.StreamID.Value).Select(x => x.Title).FirstOrDefault(),
                    SessionColor = group.Key.Color,
                    StreamID = group.Key.StreamID,
                    Presentations = ordered.Select(x => x.PresentationID).ToList()
                };
                var sponsorSession = sponsorSessions.Where(x => x.SessionID == first.SessionID).FirstOrDefault();
                if (sponsorSession != null)
                {
                    session.SponsorTitle = sponsors.Where(x => x.SponsorID == sponsorSession.SponsorID).Select(x => x.Title).FirstOrDefault();
                }
                sessionList.Add(session);
            }
            var sessions = sessionList.OrderBy(x => x.StreamID).ThenBy(x => x.Start).ToList();

            // int.MinValue differs from every real ID and from null, so the first block is always
            // flagged. Example: StreamIDs null, null, 1, 1, 2 flag the first, third and fifth
            // blocks.
            int? streamID = int.MinValue;
            foreach (var item in sessions)
            {
                if (item.StreamID != streamID)
                {
                    item.IsFirstFromStream = true;
                }
                streamID = item.StreamID;
            }

            return sessions;
        }

        /// <summary>
        /// Returns false when offline, when a sync is already running, or when any step throws. A
        /// non-null lastSync is passed as the lastChange query parameter.
        /// </summary>
        public async Task<bool> SyncPresentationsWithServerAsync(long? lastSync = null)
        {
            if (!connectivityManager.IsConnected)
            {
                return false;
            }

            // Only the check-and-set of the flag is locked. The awaits below run outside the lock,
            // since await is not allowed inside a lock statement.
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
                //Get Event to get time zone
                var ev = await EventRepo.GetEventAsync(false);

                //Get from server
                List<Presentation> serverPresentations;
                // The client is disposed as soon as the single request completes.
                using (var client = new ApiClient(connectivityManager))
                {
                    var requestUrl = URL_PRESENTATION;
                    if (lastSync != null)
                        requestUrl += string.Format("?lastChange={0}", lastSync.Value);
                    serverPresentations = await client.GetAsync<List<Presentation>>(requestUrl, true, false);
                }

                // Local rows are read after the server reply. Local presentations that the server
                // did not return are left unchanged.
                var presentations = await PresentationRepo.GetItemsAsync();
                // Local
                foreach (var item in presentations)
                {
                    // Update
                    var serverPresentation = serverPresentations.Where(x => x.PresentationID == item.PresentationID).FirstOrDefault();
                    if (serverPresentation != null)
                    {
                        if (serverPresentation.Status == RecordStatus.Active)
                        {
                            // Server fields replace the local ones and the row is marked not
                            // dirty. The time zone comes from the local event, not from the server
                            // record.
                            item.IsDirty = false;
                            item.Title = serverPresentation.Title;
                            item.Description = serverPresentation.Description;
                            item.StartDateUnix = serverPresentation.StartDateUnix;
                            item.EndDateUnix = serverPresentation.EndDateUnix;
                            item.IsBreak = serverPresentation.IsBreak;
                            item.IsMilestone = serverPresentation.IsMilestone;
                            item.LocationTitle = serverPresentation.LocationTitle;
                            item.DelegateID = serverPresentation.DelegateID;
                            item.SessionID = serverPresentation.SessionID;
                            item.EventDay = serverPresentation.EventDay;
                            item.AttachedFileUrl = serverPresentation.AttachedFileUrl;
                            item.TimeZoneIANA = ev.TimeZoneIANA;
                            item.IsPanel = serverPresentation.IsPanel;
                            item.IsNetworkOpportunity = serverPresentation.IsNetworkOpportunity;
                            item.Capacity = serverPresentation.Capacity;
                            // Removing the match leaves only presentations unknown locally for the
                            // "New" loop.
                            serverPresentations.Remove(serverPresentation);
                            // Passes the server's delegate list for this presentation to the link
                            // repository before the presentation itself is saved.
                            await PresentationDelegateRepo.SyncAsync(item.PresentationID, serverPresentation.Delegates);
                            await PresentationRepo.SaveAsync(item);
                        }
                        else
                        {
                            // Any status other than Active removes the local record together with
                            // its delegate links, and the "New" loop below does not store it again.
                            serverPresentations.Remove(serverPresentation);
                            await PresentationDelegateRepo.DeleteByPresentationIDAsync(item.PresentationID);
                            await PresentationRepo.DeleteAsync(item.ID);
                        }
                    }
                }

                // New
                foreach (var item in serverPresentations)
                {
                    // Unknown presentations are saved unless marked Deleted, so a non-Active,
                    // non-Deleted status is stored here, while the update loop above deletes a
                    // local copy with that status.
                    if (item.Status != RecordStatus.Deleted)
                    {
                        item.IsDirty = false;
                        item.TimeZoneIANA = ev.TimeZoneIANA;
                        await PresentationDelegateRepo.SyncAsync(item.PresentationID, item.Delegates);
                        await PresentationRepo.SaveAsync(item);
                    }
                }
                // Each record is saved as it is processed. If a later step throws, the changes
                // already saved remain, and the method returns false.
                return true;
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                return false;
            }
            finally
            {
                // Runs on success, failure and exception, so a later call can sync again.
                isSyncing = false;
            }
        }

        /// <summary>
        /// Sets only IsScheduled. Session and Speaker are not filled in, unlike the list loaders.
        /// </summary>
        public async Task<Presentation> GetByPresentationIdAsync(int presentationID)
        {
            var presentation = await PresentationRepo.GetByPresentationIdAsync(presentationID);
            if (presentation != null)
            {
                var schedules = await ScheduleRepo.GetItemsAsync();
                presentation.IsScheduled = schedules.Any(x => (x.PresentationID != null && x.PresentationID.Value == presentation.PresentationID));
            }
            return presentation;
        }

        /// <summary>
        /// Reads presentations for the event day that contains the current moment, unless onlyToday
        /// is false, in which case all days are read. Breaks and network opportunities are removed
        /// if their flags are set. Those filters run after ordering, so they do not change the
        /// order of what remains.
        /// </summary>
        public async Task<List<Presentation>> GetPresentationListAsync(bool onlyToday = true, bool orderedFromNow = true, bool exceptBreaks = true, bool exceptNetworkOpportunities = true)
        {
            var ev = await EventRepo.GetEventAsync(false);

            List<Presentation> list;
            // The current time in the event's time zone.
            var now = TimeZoneHelper.ConvertToTimeZone(DateTimeExtensions.FromLocalTimeToUnixTime(DateTime.Now, true), ev.TimeZoneIANA);
            // Whole days between the event's start date and today's date in the event's time zone,
            // so the first event day gives 0. Example: the event starts on day D and it is now day
            // D+2, giving 2. This value is compared with EventDay.
            var eventDay = (int)(now.Date - ev.StartDateEventLocal.Date).TotalDays;
            list = (await PresentationRepo.GetItemsAsync()).Where(x => (!onlyToday) || x.EventDay == eventDay).ToList();

            if (orderedFromNow)
            {
                // Keeps items whose end time of day is later than now's. The rest follow them,
                // each part sorted by start time.
                var ordered = list.Where(x => x.EndDateEventLocal.TimeOfDay > now.TimeOfDay).OrderBy(x => x.StartDateUnix).ToList();

                // Items already ended today follow the others. Example: at 14:00, a talk ending at
                // 15:00 comes before one that ended at 13:30. Only the time of day is compared, so
                // when onlyToday is false, items from other days are split by clock time alone.
                var other = list.Except(ordered).OrderBy(x => x.StartDateUnix).ToList();
                ordered.AddRange(other);

                if (exceptBreaks)
                {
                    ordered = ordered.Where(x => !x.IsBreak).ToList();
                }

                if (exceptNetworkOpportunities)
                {
                    ordered = ordered.Where(x => !x.IsNetworkOpportunity).ToList();
                }

                return ordered;
            }
            else
            {
                // Plain start-time order, with the same optional filters as above.
                var result = list.OrderBy(x => x.StartDateUnix).ToList();
                if (exceptBreaks)
                {
                    result = result.Where(x => !x.IsBreak).ToList();
                }

                if (exceptNetworkOpportunities)
                {
                    result = result.Where(x => !x.IsNetworkOpportunity).ToList();
                }
                return result;
            }
        }

        /// <summary>
        /// Fetches one presentation from the server by ID without storing it locally or checking
        /// connectivity first. It throws when the server returns nothing.
        /// </summary>
        public async Task<Presentation> GetFromServer(int presentationID)
        {
            Presentation serverPresentation = null;
            using (var client = new ApiClient(connectivityManager))
            {
                serverPresentation = await client.GetAsync<Presentation>("https://api.agenda.example//api/conference/presentation/" + presentationID, true, false);
            }
            if (serverPresentation == null) throw new Exception("Event was not found");
            return serverPresentation;
        }
    }
}
