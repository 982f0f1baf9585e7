using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using Xunit;

namespace Conference.Tests
{
    [Collection("server")]
    public class StartTests
    {
        [Fact]
        public void StartedAppReadsItsVersionFromTheManifest()
        {
            // Expected values as read from the app's manifest.
            Assert.Equal("1", App.VersionCode);
            Assert.Equal("1.0", App.VersionName);
            Assert.Equal(28, App.Version);
        }

        [Fact]
        public async Task SignInRefusesEmptyFieldsAndWrongPasswordsThenSyncsAndOpensTheModules()
        {
            // The test starts from the sign-in screen.
            Ui.SignOut();

            Ui.Step("type etEventCode CONF1");
            Assert.Contains("Fill in the event code", Ui.Step("tap btnLogin"));
            Ui.Step("type etUser anna");
            Ui.Step("type etPassword wrong");
            Ui.Step("tap btnLogin");
            // A wrong password must bring up the refusal text.
            Ui.WaitFor("is not right");

            Ui.Step("type etPassword secret");
            Ui.Step("tap btnLogin");
            Ui.WaitFor("Go to the agenda");
            // The first sync after sign-in has loaded all eight sample presentations.
            Assert.Equal(8, (await new PresentationRepository().GetItemsAsync()).Count);

            Ui.Step("menu home");
            Ui.Step("tap Agenda");
            Ui.WaitFor("Welcome and keynote");
        }

        [Fact]
        public async Task OpenedModulesReachTheServerWithTheNextSync()
        {
            Ui.EnsureSignedIn();
            // Visits already on the server and the start time are recorded so that older visits do
            // not count.
            var before = await ServerVisitsAsync();
            var start = DateTime.Now.FromLocalTimeToUnixTime(true);

            Ui.Open("Messages");
            Ui.Open("Sponsors");
            Ui.Open("Notes");
            // A forced sync sends the visits logged while the modules were opened.
            await new DataService(null, new Online(), new Reminders()).RunAsync(forceRun: true);
            var end = DateTime.Now.FromLocalTimeToUnixTime(true);

            var after = await ServerVisitsAsync();
            foreach (var module in new[] { ModuleType.Message, ModuleType.Sponsor, ModuleType.Note })
            {
                // Counts are compared rather than checked exactly, since earlier runs leave visits
                // on the server; each module's newest visit must fall between start and end.
                Assert.True(after.Count(x => x.Module == module) > before.Count(x => x.Module == module), module + " was not sent");
                Assert.InRange(after.Last(x => x.Module == module).DateUnix, start, end);
            }
            // After a successful send, no visit is left locally.
            Assert.Empty(await new LogModuleRepository().GetItemsAsync());
        }

        /// <summary>
        /// Reads every module visit stored on the server.
        /// </summary>
        static async Task<List<LogModule>> ServerVisitsAsync()
        {
            using (var client = new ApiClient(new Online()))
                return await client.GetAsync<List<LogModule>>(LogModuleService.URL_LOGMODULE, true);
        }
    }
}
