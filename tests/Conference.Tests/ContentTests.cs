/*
 * UI tests for notes, sponsors, questions, polls, feedback and the evaluation form, each driving
 * the app through Ui steps and then reading the result back from the server. One Online instance
 * is shared by all API calls in the class. Each run's random id marks the texts it creates so they
 * can be found on the server.
 */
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
    public class ContentTests
    {
        readonly Online online = new Online();
        /// <summary>
        /// Six hex digits from a new GUID, appended to titles and texts so this run's data is
        /// unique.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Opens a presentation of the first day from the agenda, listed by time.
        /// </summary>
        static void OpenPresentation(string title)
        {
            // Opens the first day and first tab so the title is found in that day's list.
            Ui.Open("Agenda");
            Ui.Step("item spinnerToolbar 0");
            Ui.Step("item agendaTabs 0");
            Ui.Step("tap \"" + title + "\"");
            // The poll button marks the presentation's detail screen as loaded.
            Ui.WaitFor("#btnPoll");
        }

        async Task<List<Note>> ServerNotesAsync()
        {
            using (var client = new ApiClient(online))
                return await client.GetAsync<List<Note>>(NoteService.URL_NOTE, true);
        }

        /// <summary>
        /// Runs a note through create, edit and delete, matching local and server records by
        /// NoteID.
        /// </summary>
        [Fact]
        public async Task NoteCreatedEditedAndDeletedIsStoredAndSent()
        {
            var title = "Note " + id;
            Ui.Open("Notes");
            Ui.Step("tap fab");
            Ui.Step("type editTextTitle " + title);
            Ui.Step("type editTextContent first " + id);
            Ui.Step("menu menu_save");
            // The list shows the note's content in its #code view, which shows the save finished.
            Ui.WaitFor("#code \"first " + id + "\"");
            var note = (await new NoteRepository().GetNotesAsync()).Single(x => x.Title == title);
            Assert.Contains(await ServerNotesAsync(), x => x.NoteID == note.NoteID && x.Content == "first " + id);

            Ui.Step("tap \"" + title + "\"");
            Ui.Step("type editTextContent second " + id);
            Ui.Step("menu menu_save");
            Ui.WaitFor("#code \"second " + id + "\"");
            // Reads the local row by its database key, ID, which stays the same across the edit.
            Assert.Equal("second " + id, (await new NoteRepository().FindAsync(note.ID)).Content);
            Assert.Contains(await ServerNotesAsync(), x => x.NoteID == note.NoteID && x.Content == "second " + id);

            Ui.Step("tap \"" + title + "\"");
            Ui.Step("menu menu_delete");
            Ui.Step("tap alert_dialog_btn_ok");
            // Waits for the notes screen's #imageDocument before checking that the title is gone.
            Ui.WaitFor("#imageDocument");
            Assert.DoesNotContain(title, Ui.Screen());
            Assert.DoesNotContain(await new NoteRepository().GetNotesAsync(), x => x.Title == title);
            Assert.DoesNotContain(await ServerNotesAsync(), x => x.NoteID == note.NoteID);
        }

        /// <summary>
        /// Sponsors open on the category list; picking a category swaps it for that category's
        /// sponsors.
        /// </summary>
        [Fact]
        public void SponsorListIsFilteredByCategory()
        {
            var categories = Ui.Open("Sponsors");
            Assert.Contains("#title \"Gold\"", categories);
            Assert.DoesNotContain("Cloudlab", categories);

            // After Gold is picked, Cloudlab is listed and the category list is gone.
            var gold = Ui.Step("tap Gold");
            Assert.Contains("#title \"Cloudlab\"", gold);
            Assert.DoesNotContain("#categoryList", gold);

            // Clearing the filter returns to the categories before the next one is picked.
            Ui.Step("menu menu_clear");
            var media = Ui.Step("tap \"Media partner\"");
            Assert.Contains("#sponsorList", media);
            Assert.DoesNotContain("Cloudlab", media);
        }

        /// <summary>
        /// An empty question gives an error on the field; a filled one is shown and sent.
        /// </summary>
        [Fact]
        public async Task QuestionIsSentAndAnEmptyOneRefused()
        {
            OpenPresentation("Welcome and keynote");
            Ui.Step("tap btnQuestion");
            Ui.WaitFor("#e_question");

            Assert.Contains("(error \"Enter a question\")", Ui.Step("tap btn_send"));

            var question = "How long is the talk " + id + "?";
            Ui.Step("type e_question " + question);
            Ui.Step("tap btn_send");
            Ui.WaitFor("#txtQuestion \"" + question + "\"");
            // The keynote is presentation 1, whose questions are read from the server.
            Assert.Contains(await new QuestionService(online).GetQuestionsAsync(1), x => x.Content == question);
        }

        /// <summary>
        /// Votes in presentation 3's poll, then sends feedback for the keynote (presentation 1),
        /// checking each on the server.
        /// </summary>
        [Fact]
        public async Task PollVoteAndFeedbackAreStoredOnTheServer()
        {
            OpenPresentation("Building offline-first mobile apps");
            Ui.Step("tap btnPoll");
            Ui.WaitFor("Which platform do you build for?");
            Ui.Step("tap iOS");
            Ui.Step("tap Vote");
            Ui.WaitFor("Thank you for voting!");
            Assert.True((await new PollService(online).GetPollAsync(3)).IsVoted);

            // Two backs leave the poll and the presentation, returning to the agenda list.
            Ui.Step("back");
            Ui.Step("back");
            Ui.Step("tap \"Welcome and keynote\"");
            Ui.Step("tap btnPoll");
            // The third poll tab holds the feedback form.
            Ui.Step("item pollTabs 2");
            Ui.WaitFor("How was the keynote?");
            Ui.Step("item Answer2 5");
            Ui.Step("type Answer6 Great " + id);
            Ui.Step("tap \"Send feedback\"");
            Ui.WaitFor("Thank you for your feedback!");
            Assert.True((await new FeedbackService(online).GetFeedbackAsync(1)).IsSubmitted);
        }

        /// <summary>
        /// Opens the evaluation form from a #evaluation link in a message, then checks that a send
        /// with a required answer missing is refused.
        /// </summary>
        [Fact]
        public async Task EvaluationWithARequiredQuestionLeftEmptyIsRefusedThenSubmitted()
        {
            Ui.Open("Messages");
            Ui.WaitFor("Marek Dvorak");
            Ui.Step("tap \"Marek Dvorak\"");
            Ui.Step("type etMessage Please fill in the #evaluation " + id);
            Ui.Step("tap btnSend");
            Ui.WaitFor("#evaluation " + id);
            // Own messages show the link once the conversation is read back from the database.
            Ui.Step("back");
            // Reopening the conversation reloads it, so the link in the just-sent message can be
            // tapped.
            Ui.Step("tap \"Marek Dvorak\"");
            Ui.WaitFor("Please fill in the #evaluation " + id);
            Ui.Step("tap \"Please fill in the #evaluation " + id + "\"");
            Ui.WaitFor("How would you rate the event overall?");
            // Leaving the app and coming back loads the form again; it is drawn once.
            Assert.Equal(2, Ui.LeaveAndReturn().Split("How would you rate the event overall?").Length);

            Ui.Step("tap Send");
            Ui.WaitFor("Please answer required questions");

            // Answers question 2, which the server then holds as "True"; question 1 is not touched
            // here and must read "3".
            Ui.Step("tap 2");
            Ui.Step("tap Send");
            Ui.WaitFor("You have already submitted the evaluation form");
            using (var client = new ApiClient(online))
            {
                var answers = await client.GetAsync<List<EvaluationFormResult>>(EvaluationFormService.URL + "/1/result", true);
                Assert.Contains(answers, x => x.EvaluationFormQuestionID == 2 && x.Answer == "True");
                Assert.Contains(answers, x => x.EvaluationFormQuestionID == 1 && x.Answer == "3");
            }
        }
    }
}
