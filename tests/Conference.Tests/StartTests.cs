using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Repositories;
using Xunit;

namespace Conference.Tests
{
    [Collection("server")]
    public class StartTests
    {
        [Fact]
        public void StartedAppReadsItsVersionFromTheManifest()
        {
            Assert.Equal("1", App.VersionCode);
            Assert.Equal("1.0", App.VersionName);
            Assert.Equal(28, App.Version);
        }

        [Fact]
        public async Task SignInRefusesEmptyFieldsAndWrongPasswordsThenSyncsAndOpensTheModules()
        {
            Ui.SignOut();

            Ui.Step("type etEventCode CONF1");
            Assert.Contains("Fill in the event code", Ui.Step("tap btnLogin"));
            Ui.Step("type etUser anna");
            Ui.Step("type etPassword wrong");
            Ui.Step("tap btnLogin");
            Ui.WaitFor("is not right");

            Ui.Step("type etPassword secret");
            Ui.Step("tap btnLogin");
            Ui.WaitFor("Go to the agenda");
            Assert.Equal(8, (await new PresentationRepository().GetItemsAsync()).Count);

            Ui.Step("menu home");
            Ui.Step("tap Agenda");
            Ui.WaitFor("Welcome and keynote");
        }
    }
}
