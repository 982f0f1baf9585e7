/*
 * UI tests that drive the app through text commands in Ui, where Open, Step and WaitFor return a
 * text dump of the screen that the assertions search for substrings. The tests check the result
 * three ways: on screen, in local repositories and services, and on the server through ApiClient.
 * OpenProfile gives the profile tests a common start with the help overlay closed. The logout test
 * signs in again at its end, so later tests still find a signed-in user.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using SkiaSharp;
using Xunit;

namespace Conference.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another, so these tests never change the
    /// shared app and server state at the same time.
    /// </summary>
    [Collection("server")]
    public class UserTests
    {
        /// <summary>
        /// Opens the profile, closing its help overlay (shown until it is first tapped).
        /// </summary>
        static string OpenProfile()
        {
            var screen = Ui.Open("My profile");
            // The overlay covers the profile, so the logout button is only asserted after it is
            // tapped away.
            if (screen.Contains("tag=HelpImage"))
                screen = Ui.Step("tap HelpImage");
            Assert.Contains("#btnLogout", screen);
            return screen;
        }

        static async Task<User> ServerProfileAsync()
        {
            using (var client = new ApiClient(new Online()))
                return await client.GetAsync<User>(UserService.URL, true);
        }

        [Fact]
        public async Task EditedProfileIsSavedToTheServerButAnInvalidEmailIsRefused()
        {
            OpenProfile();
            var email = (await new UserRepository().GetUserAsync()).Email;
            // Eight random hex characters make the job title unique, so the assertions cannot pass
            // on a value left by an earlier run.
            var job = "Head of " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Ui.Step("menu menuEdit");

            Ui.Step("type etEmail anna@example");
            // The save is expected to be refused with an error on the field, which keeps the form
            // in edit mode for the steps that follow.
            Assert.Contains("#etEmail \"anna@example\" (error \"Invalid e-mail address\")", Ui.Step("menu save"));

            // Putting back the email read at the start makes the save valid and leaves the account
            // unchanged apart from the job title.
            Ui.Step("type etEmail " + email);
            Ui.Step("type etJobTitle " + job);
            Ui.Step("menu save");
            Assert.Contains("#txtJobTitle \"" + job + "\"", Ui.WaitFor("#btnLogout"));

            var server = await ServerProfileAsync();
            Assert.Equal((job, email), (server.JobTitle, server.Email));
        }

        [Fact]
        public async Task PickedJpegIsUploadedAndShownAsTheProfilePicture()
        {
            // A unique temp path keeps runs from picking up one another's image.
            var file = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var bitmap = new SKBitmap(800, 600))
            {
                bitmap.Erase(SKColors.Teal);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
                    File.WriteAllBytes(file, data.ToArray());
            }
            OpenProfile();
            // The server's current picture is the baseline used to detect the upload.
            var before = (await ServerProfileAsync()).Picture;
            Ui.Step("menu menuEdit");

            Ui.Step("tap pictureImage");
            Ui.WaitFor("Choose a picture");
            Ui.Step("pick " + file);

            var clock = Stopwatch.StartNew();
            User user;
            // The loop checks the local user until its picture differs from the baseline or 30
            // seconds pass; on timeout the assertion below fails.
            while ((user = await new UserRepository().GetUserAsync()).Picture == before && clock.Elapsed.TotalSeconds < 30)
                Ui.Screen();
            Assert.NotEqual(before, (await ServerProfileAsync()).Picture);
            Assert.Equal(user.Picture, (await ServerProfileAsync()).Picture);
            using (var stored = SKBitmap.Decode(user.PictureLocalPath))
                Assert.Equal((500, 375), (stored.Width, stored.Height));
            Assert.Contains("#pictureImage image=" + Path.GetFileName(user.PictureLocalPath), Ui.Step("back"));
        }

        [Fact]
        public void EventPageFromTheAgendaShowsTheVenueAndWritesToSupport()
        {
            Ui.Open("Agenda");
            Ui.Step("menu menu_event");
            var page = Ui.WaitFor("#mainToolbar \"Open Source Days 2027\"");
            Assert.Contains("#txtLocationAddress \"Main Street 1, Prague\"", page);
            Assert.Contains("[intent] android.intent.action.SENDTO mailto:help@conference-app.example", Ui.Step("tap txtEmail"));
        }

        [Fact]
        public async Task LogListsEntriesAndClearingEmptiesIt()
        {
            var message = "Test failure " + Guid.NewGuid().ToString("N").Substring(0, 8);
            LogService.Error("Test", message);

            Ui.Open("Log");
            Assert.Contains("#txtLogMessage \"" + message + "\"", Ui.WaitFor(message));

            // Clearing is checked both on screen and in storage.
            Assert.Contains("#txtEmpty \"The log is empty\"", Ui.Step("menu menuDelete"));
            Assert.Empty(await LogService.GetItemsAsync());
        }

        [Fact]
        public async Task LogoutReturnsToSignInAndEmptiesTheDatabase()
        {
            OpenProfile();

            Ui.Step("tap btnLogout");
            Ui.WaitFor("[LoginActivity]");
            // Logout must remove the local user, the cached presentations and the auth data.
            Assert.Null(await new UserRepository().GetUserAsync());
            Assert.Empty(await new PresentationRepository().GetItemsAsync());
            Assert.Null(await new AuthService(new Online()).GetAuthDataAsync());

            // Signed in again, the profile's help overlay shows once more and closes on a tap.
            Ui.SignIn();
            Assert.Contains("tag=HelpImage image=help_profile", Ui.Open("My profile"));
            Assert.Contains("#btnLogout", Ui.Step("tap HelpImage"));
            // Once tapped, the overlay stays hidden when the profile is opened again.
            Assert.DoesNotContain("HelpImage", Ui.Open("My profile"));
        }
    }
}
