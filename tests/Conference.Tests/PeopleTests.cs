using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using Xunit;

namespace Conference.Tests
{
    [Collection("server")]
    public class PeopleTests
    {
        /// <summary>
        /// Always reports a connection, so ApiClient calls made by the test itself go out.
        /// </summary>
        readonly Online online = new Online();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, and the first six are kept, e.g.
        /// "3f9a1c"; xUnit builds a new instance for each test, so each test gets its own id.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Reads every conversation on the server and flattens their messages into one list; a new
        /// client is made and disposed on each call.
        /// </summary>
        async Task<List<MessageServerViewModel>> ServerMessagesAsync()
        {
            using (var client = new ApiClient(online))
                return (await client.GetAsync<List<ConversationServerViewModel>>(MessageService.URL_MESSAGE, true)).SelectMany(x => x.Messages).ToList();
        }

        [Fact]
        public void SearchNarrowsTheAttendeeList()
        {
            Ui.Open("People");
            Ui.WaitFor("#name \"Marek Dvorak\"");
            Ui.Step("tap android:search_button");

            // Typing "jan" must keep Dr. Jana Novakova and drop Marek Dvorak; Step returns the
            // screen text once it has settled.
            var found = Ui.Step("type android:search_src_text jan");
            Assert.Contains("#name \"Dr. Jana Novakova\"", found);
            Assert.DoesNotContain("Marek Dvorak", found);
            // "nobody" followed by the random id matches no attendee, so the empty-search text
            // must show.
            Assert.Contains("Nobody matches the search", Ui.Step("type android:search_src_text nobody" + id));

            // Closing the search must bring back the full list, Marek included.
            Assert.Contains("#name \"Marek Dvorak\"", Ui.Step("tap android:search_close_btn"));
        }

        [Fact]
        public void PeersFromPeopleListEveryAttendeeAndSearchTheirCompany()
        {
            Ui.Open("People");
            Ui.Step("menu menu_peer");
            // WaitFor returns everything shown since the last wait, so the Peers title and Marek's
            // row are checked in one capture.
            Assert.Contains("#name \"Marek Dvorak\"", Ui.WaitFor("#mainToolbar \"Peers\""));
            Ui.Step("tap android:search_button");

            // "cloudlab" appears in neither expected name, so these matches can only come from the
            // company field.
            var found = Ui.Step("type android:search_src_text cloudlab");
            Assert.Contains("#name \"Dr. Jana Novakova\"", found);
            Assert.Contains("#name \"Priya Raman\"", found);
            Assert.DoesNotContain("Marek Dvorak", found);
        }

        [Fact]
        public async Task PersonDetailShowsTheSyncedDataAndOpensANoteForThem()
        {
            Ui.Open("People");
            Ui.WaitFor("#name \"Marek Dvorak\"");
            Ui.Step("tap \"Marek Dvorak\"");
            // The detail screen is recognised by Marek's synced e-mail; the same capture is then
            // checked for his other fields.
            var detail = Ui.WaitFor("#txtEmail \"marek@health.example\"");
            Assert.Contains("#txtCompanyName \"Health Apps\"", detail);
            Assert.Contains("#txtJobTitle \"Developer\"", detail);
            Assert.Contains("tag=4 \"Data\"", detail);

            Ui.Step("tap btnAddNote");
            Ui.WaitFor("#editTextContent");
            Ui.Step("type editTextContent bring the demo " + id);
            Ui.Step("menu menu_save");
            // The saved note must show on the detail screen before its stored row is read.
            Ui.WaitFor("#txtNote \"bring the demo " + id + "\"");

            // Single fails if no note, or more than one, carries this run's text.
            var note = (await new NoteRepository().GetNotesAsync()).Single(x => x.Content == "bring the demo " + id);
            // The note must belong to Marek's delegate record (DelegateID 11) as a delegate note,
            // and a NoteID other than the default 0 shows it was given an ID.
            Assert.Equal((11, NoteType.Delegate), (note.DelegateID, note.Type));
            Assert.NotEqual(0, note.NoteID);
        }

        [Fact]
        public async Task MessageToAnotherUserReachesTheServerAndShowsInTheThread()
        {
            var text = "see you at lunch " + id;
            Ui.Open("Messages");
            Ui.Step("tap fab");
            Ui.Step("type actvRecipient mar");
            // Picks the first suggestion for "mar"; the wait below confirms that it is Marek.
            Ui.Step("item actvRecipient 0");
            Ui.WaitFor("#TextView_RecipientName \"Marek Dvorak\"");
            Ui.Step("type etNewMessage " + text);
            Ui.Step("tap btnNewSend");
            var thread = Ui.WaitFor("#TextView_Message \"" + text + "\"");
            Assert.Contains("#etMessage", thread);
            // The server must hold exactly one message with this text, with a single recipient,
            // user 2.
            var sent = (await ServerMessagesAsync()).Single(x => x.Text == text);
            Assert.Equal(2, Assert.Single(sent.Recipients).UserID);

            // A blank reply is not sent.
            Assert.Equal(2, Ui.Step("tap btnSend").Split("#TextView_Message").Length);
            // The split above gives two parts, so the thread shows the one message marker; the
            // server must also still hold just one message tied to the first message's
            // OriginalMessageID.
            Assert.Single(await ServerMessagesAsync(), x => x.Recipients.Any(r => r.OriginalMessageID == sent.Recipients[0].OriginalMessageID));
        }

        [Fact]
        public async Task FirstMessageWhoseSendFailedIsSentAgain()
        {
            var text = "not sent yet " + id;
            // Sign-in comes first so that Settings.UserID and the database belong to the sample
            // user before the failed message is stored.
            Ui.EnsureSignedIn();
            // What a failed first message to Marek leaves: stored, with no server ID.
            var message = new Message { Text = text, UserID = Settings.UserID, DateUnix = DateTime.UtcNow.FromDateTimeToUnixTime(), HasSendFailed = true };
            // The recipient row below refers to message.ID, so the message is inserted first.
            await new MessageRepository().InsertAsync(message);
            await new RecipientRepository().InsertAsync(new Recipient { LocalMessageID = message.ID, UserID = 2 });
            Ui.Open("Messages");
            // The first tap opens the conversation; the second tap, on the message in the thread,
            // must offer to resend it.
            Ui.Step("tap \"" + text + "\"");
            Ui.WaitFor("#TextView_Message \"" + text + "\"");
            Assert.Contains("Send it again?", Ui.Step("tap \"" + text + "\""));
            Ui.Step("tap alert_dialog_btn_ok");

            // The resend goes out in the background, so the server is polled every 200 ms for up
            // to 10 s; the assertion after the loop repeats the check, so a timeout fails there.
            var clock = Stopwatch.StartNew();
            while (!(await ServerMessagesAsync()).Any(x => x.Text == text) && clock.Elapsed.TotalSeconds < 10)
                await Task.Delay(200);
            Assert.Contains(await ServerMessagesAsync(), x => x.Text == text && x.Recipients.Single().UserID == 2);
            // WaitFor clears the collected screen text; the capture must show the message and no
            // crash marker.
            Assert.DoesNotContain("[crash]", Ui.WaitFor(text));
        }

        [Fact]
        public async Task ReceivedMessageMarksTheConversationSeen()
        {
            // A message from the sample event addressed to the signed-in user.
            const string text = "Hi Anna, shall we meet at the coffee break?";
            Ui.Open("Messages");
            Ui.WaitFor("#txtMessage \"" + text + "\"");
            Ui.Step("tap \"" + text + "\"");
            Ui.WaitFor("#TextView_Message \"" + text + "\"");

            var clock = Stopwatch.StartNew();
            Message local;
            MessageServerViewModel server;
            // The local flag and the server status are updated separately, so both are read again
            // every 200 ms until both show seen or 10 s pass; do-while always waits before the
            // first read.
            do
            {
                await Task.Delay(200);
                local = (await new MessageRepository().GetItemsAsync()).Single(x => x.Text == text);
                server = (await ServerMessagesAsync()).Single(x => x.Text == text);
            }
            while (!(local.WasSeen && server.Recipients.Single().Status == RecipientStatus.Seen) && clock.Elapsed.TotalSeconds < 10);
            Assert.True(local.WasSeen);
            // The only recipient is user 1, the signed-in user in the sample data, and the server
            // must mark it as seen.
            Assert.Equal((1, RecipientStatus.Seen), (server.Recipients.Single().UserID, server.Recipients.Single().Status));
        }
    }
}
