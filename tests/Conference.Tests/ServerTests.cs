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

            Assert.False(await auth.LoginAsync("CONF1", "anna", "wrong"));
            Assert.False(await auth.IsAuthAsync());
        }

        [Fact]
        public async Task SyncFillsTheDatabaseAndLaterRunsFetchOnlyChanges()
        {
            var data = new DataService(null, online, new Reminders());
            Assert.Equal(SyncResult.FullSuccess, await data.RunAsync(forceRun: true));

            Assert.Equal(8, (await new PresentationRepository().GetItemsAsync()).Count);
            Assert.Equal(2, (await new SponsorRepository().GetItemsAsync()).Count);
            Assert.Equal("Open Source Days 2027", (await new EventRepository().GetEventAsync()).Title);
            var user = await new UserRepository().GetUserAsync();
            Assert.Equal(1, Settings.UserID);
            Assert.NotNull(user.LastSynced);

            // Another device of the same user adds a note; the next run brings only that.
            using (var client = new ApiClient(online))
                await client.PostAsync<Note>(NoteService.URL_NOTE, new Note { NoteID = -1, Title = "from the web" });
            await Database.Connection.DeleteAllAsync<Presentation>();

            Assert.Equal(SyncResult.FullSuccess, await data.RunAsync(user.LastSynced, forceRun: true));
            Assert.DoesNotContain(await new PresentationRepository().GetItemsAsync(), x => x.PresentationID == 1);
            Assert.Contains(await new NoteRepository().GetNotesAsync(), x => x.Title == "from the web");
        }

        [Fact]
        public async Task PostedNoteAndScheduleComeBackFromTheServer()
        {
            var notes = new NoteService(online);
            await notes.SaveAsync(new Note { Title = "ask about pricing", DelegateID = 11 });
            Assert.NotEqual(0, Assert.Single(await notes.NoteRepo.GetItemsAsync()).NoteID);

            var schedule = new ScheduleService(online, new Reminders());
            await new EventService(online).SyncEventWithServerAsync();
            await schedule.ScheduleAsync(new Presentation { PresentationID = 3 });

            await Database.Connection.DeleteAllAsync<Note>();
            await Database.Connection.DeleteAllAsync<Schedule>();
            Assert.True(await notes.SyncNotesWithServerAsync());
            Assert.True(await schedule.SyncScheduleWithServerAsync());
            Assert.Contains(await notes.NoteRepo.GetNotesAsync(), x => x.Title == "ask about pricing" && x.DelegateID == 11);
            Assert.Contains(await schedule.ScheduleRepo.GetItemsAsync(), x => x.PresentationID == 3 && x.ScheduleID != 0);
        }

        [Fact]
        public async Task ScannedCardBecomesALead()
        {
            var delegates = new DelegateService(online);
            await delegates.SyncDelegatesWithServerAsync(null, null, true);
            var card = new vCard { UniqueId = "BADGE-0002" };
            card.EmailAddresses.Add(new vCardEmailAddress { Address = "marek@card.example" });

            await delegates.CreateLeadAsync(card);

            var lead = Assert.Single(await delegates.GetLeadsAsync());
            Assert.Equal((2, "marek@card.example"), (lead.UserID, lead.Email));
        }

        [Fact]
        public async Task ToolbarComesFromTheModuleSettings()
        {
            var items = await ToolbarService.LoadToolbarItemsAsync("Main");

            Assert.Equal(1, items.Single(x => x.Name == ToolbarItemNames.Agenda).Value);
            Assert.True(items.Single(x => x.Name == ToolbarItemNames.Website).IsActive);
            Assert.Empty(await ToolbarService.LoadToolbarItemsAsync("Nothing"));
        }
    }
}
