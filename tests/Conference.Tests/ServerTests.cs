using System;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using Thought.vCards;
using Xunit;

namespace Conference.Tests
{
    [Collection("server")]
    public class ServerTests : DatabaseTest
    {
        readonly Online online = new Online();

        /// <summary>Connected except at the numbered connectivity checks that Up refuses; Sending runs as each request goes out.</summary>
        class Patchy : IConnectivity
        {
            /// <summary>
            /// Counts every IsConnected read, so Up receives 1 for the first check, 2 for the
            /// second, and so on.
            /// </summary>
            int checks;
            /// <summary>
            /// Connected by default; e.g. n =&gt; n != 2 drops only the second check, and n =&gt; n
            /// &lt;= 2 drops every check from the third onward.
            /// </summary>
            public Func<int, bool> Up = n => true;
            public Action Sending = () => { };
            public bool IsConnected => Up(++checks);
            /// <summary>
            /// The getter always returns false; only setting true runs Sending, and setting false
            /// does nothing.
            /// </summary>
            public bool IsDoingNetworkActivity { get => false; set { if (value) Sending(); } }
        }

        /// <summary>
        /// The base class empties the database first and the sign-in follows, so every test here
        /// starts with a fresh token; if sign-in fails, every test fails.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            Assert.True(await new AuthService(online).LoginAsync("CONF1", "anna", "secret"));
        }

        [Fact]
        public async Task SignInTakesOnlyTheRightPasswordAndRefreshesItsToken()
        {
            var auth = new AuthService(online);
            var first = (await auth.GetAuthDataAsync()).AccessToken;

            var refreshed = await auth.RefreshAccessTokenAsync();
            Assert.NotEqual(first, refreshed.AccessToken);

            // After a refused sign-in the service no longer reports being signed in, so the
            // earlier token does not survive.
            Assert.False(await auth.LoginAsync("CONF1", "anna", "wrong"));
            Assert.False(await auth.IsAuthAsync());
        }

        [Fact]
        public async Task SyncFillsTheDatabaseAndLaterRunsFetchOnlyChanges()
        {
            var data = new DataService(null, online, new Reminders());
            Assert.Equal(SyncResult.FullSuccess, await data.RunAsync(forceRun: true));

            // These counts and the title come from the sample event loaded into the server.
            Assert.Equal(8, (await new PresentationRepository().GetItemsAsync()).Count);
            Assert.Equal(2, (await new SponsorRepository().GetItemsAsync()).Count);
            Assert.Equal("Open Source Days 2027", (await new EventRepository().GetEventAsync()).Title);
            var user = await new UserRepository().GetUserAsync();
            // The sync stores the signed-in user's ID, which is 1 in the sample data.
            Assert.Equal(1, Settings.UserID);
            Assert.NotNull(user.LastSynced);

            // Another device of the same user adds a note; the next run brings only that.
            using (var client = new ApiClient(online))
                await client.PostAsync<Note>(NoteService.URL_NOTE, new Note { NoteID = -1, Title = "from the web" });
            // With presentations deleted locally, the second run can show what it fetched: the
            // unchanged presentations stay missing and only the new note arrives.
            await Database.Connection.DeleteAllAsync<Presentation>();

            // Passing LastSynced limits the run to changes made since then.
            Assert.Equal(SyncResult.FullSuccess, await data.RunAsync(user.LastSynced, forceRun: true));
            Assert.DoesNotContain(await new PresentationRepository().GetItemsAsync(), x => x.PresentationID == 1);
            Assert.Contains(await new NoteRepository().GetNotesAsync(), x => x.Title == "from the web");
        }

        [Fact]
        public async Task PostedNoteAndScheduleComeBackFromTheServer()
        {
            var notes = new NoteService(online);
            // Saving while online posts the note, so the stored row ends up with a NoteID other
            // than 0.
            await notes.SaveAsync(new Note { Title = "ask about pricing", DelegateID = 11 });
            Assert.NotEqual(0, Assert.Single(await notes.NoteRepo.GetItemsAsync()).NoteID);

            var schedule = new ScheduleService(online, new Reminders());
            await new EventService(online).SyncEventWithServerAsync();
            await schedule.ScheduleAsync(new Presentation { PresentationID = 3 });

            // Both local tables are cleared, so the rows checked below can only have come back
            // from the server.
            await Database.Connection.DeleteAllAsync<Note>();
            await Database.Connection.DeleteAllAsync<Schedule>();
            Assert.True(await notes.SyncNotesWithServerAsync());
            Assert.True(await schedule.SyncScheduleWithServerAsync());
            Assert.Contains(await notes.NoteRepo.GetNotesAsync(), x => x.Title == "ask about pricing" && x.DelegateID == 11);
            Assert.Contains(await schedule.ScheduleRepo.GetItemsAsync(), x => x.PresentationID == 3 && x.ScheduleID != 0);
        }

        [Fact]
        public async Task NoteEditWhoseSendingFailsStaysForTheNextSync()
        {
            var note = new Note { Title = "first" };
            await new NoteService(online).SaveAsync(note);
            note.Title = "edited";
            await new NoteService(online).SaveAsync(note, false);

            // The connection drops just for the note's post; the server's list still has the note.
            Assert.True(await new NoteService(new Patchy { Up = n => n != 2 }).SyncNotesWithServerAsync());
            // The sync as a whole still reports success, but the note whose post failed stays
            // dirty, so a later sync tries it again.
            Assert.True((await new NoteRepository().GetItemsAsync()).Single(x => x.ID == note.ID).IsDirty);
        }

        [Fact]
        public async Task VisitLoggedWhileTheVisitsAreSentWaitsForTheNextSync()
        {
            await new UserRepository().InsertAsync(new User { UserID = 1 });
            var visits = new LogModuleService(online);
            // One Note visit is stored before the sync starts sending.
            await visits.InsertAsync(ModuleType.Note);

            // When the sync marks network activity, Sending logs a Sponsor visit on another thread
            // and blocks until it is stored, so the new visit lands while the earlier one is being
            // sent.
            var network = new Patchy { Sending = () => Task.Run(() => visits.InsertAsync(ModuleType.Sponsor)).Wait() };
            Assert.True(await new LogModuleService(network).SyncWithServerAsync());
            // The sent Note visit is removed, while the Sponsor visit logged during sending is
            // kept for the next sync.
            Assert.Equal(ModuleType.Sponsor, Assert.Single(await visits.LogModuleRepo.GetItemsAsync()).Module);
        }

        [Fact]
        public async Task FailedPictureDownloadGivesNoPathAndKeepsThePictureHad()
        {
            // A missing file gives a null path rather than an exception.
            Assert.Null(await new FileService(online).DownloadPictureAsync(ApiClient.ApiUrl + "/api/file?name=missing.png", "missing.png"));

            // The server's logo is newer, but the connection drops once the event is read.
            await new EventRepository().InsertAsync(new Event { EventID = 1, TimeZoneIANA = "Europe/Prague", LogoLocalPath = "old.png", LogoLastDownloadedUnix = 1 });
            // LogoLastDownloadedUnix of 1 makes the server's logo newer; the first two checks pass
            // and every later one fails, so the logo download fails and the stored path must stay
            // "old.png".
            await new EventService(new Patchy { Up = n => n <= 2 }).SyncEventWithServerAsync();
            Assert.Equal("old.png", (await new EventRepository().GetEventAsync()).LogoLocalPath);
        }

        [Fact]
        public async Task ScannedCardBecomesALead()
        {
            var delegates = new DelegateService(online);
            await delegates.SyncDelegatesWithServerAsync(null, null, true);
            // The card's e-mail differs from the synced one, so the lead below must take its
            // address from the card while matching its UniqueId to user 2.
            var card = new vCard { UniqueId = "BADGE-0002" };
            card.EmailAddresses.Add(new vCardEmailAddress { Address = "marek@card.example" });

            await delegates.CreateLeadAsync(card);

            var lead = Assert.Single(await delegates.GetLeadsAsync());
            Assert.Equal((2, "marek@card.example"), (lead.UserID, lead.Email));
        }

        [Fact]
        public async Task ToolbarComesFromTheModuleSettings()
        {
            // Items are read from the module settings for the named screen; an unknown name gives
            // an empty list, not null.
            var items = await ToolbarService.LoadToolbarItemsAsync("Main");

            Assert.Equal(1, items.Single(x => x.Name == ToolbarItemNames.Agenda).Value);
            Assert.True(items.Single(x => x.Name == ToolbarItemNames.Website).IsActive);
            Assert.Empty(await ToolbarService.LoadToolbarItemsAsync("Nothing"));
        }
    }
}
