/*
 * UI tests for the agenda and the personal schedule, which drive the running app through Ui steps
 * and then check the result in both the local ScheduleRepository and the server's schedule list.
 * Each run tags the locations it creates with a random id, so leftovers from earlier runs can be
 * told apart. The tests share the "server" xUnit collection, so they never run in parallel with
 * other tests in it. The last test skips the screens and calls ScheduleService directly to time a
 * reminder notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Conference.Services;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using Xunit;

namespace Conference.Tests
{
    [Collection("server")]
    public class AgendaTests
    {
        /// <summary>
        /// The first six hex digits of a new GUID, added to locations so each run's meetings can be
        /// found, e.g. "Lobby 3f9a1c".
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Reads the server's schedule through a fresh ApiClient and keeps only Active records, so
        /// removed entries do not satisfy the Contains checks.
        /// </summary>
        static async Task<List<Schedule>> ServerScheduleAsync()
        {
            using (var client = new ApiClient(new Online()))
                return (await client.GetAsync<List<Schedule>>(ScheduleService.URL_SCHEDULE, true)).Where(x => x.Status == RecordStatus.Active).ToList();
        }

        /// <summary>A new meeting with Tomas Berg from the schedule's button, on the shown day.</summary>
        static void NewMeeting(string location)
        {
            Ui.Step("tap fab");
            Ui.WaitFor("#etStartTime");
            Ui.Step("type autocomplete Tom");
            Ui.Step("item autocomplete 0");
            Ui.Step("type etLocation " + location);
        }

        /// <summary>
        /// Adds presentation 4 from the first day's agenda to the schedule, then checks it on the
        /// device, on the server and in My schedule.
        /// </summary>
        [Fact]
        public async Task AgendaListsTheDaysTalksAndAddingOneSchedulesItHereAndOnTheServer()
        {
            Ui.Open("Agenda");
            Ui.Step("item spinnerToolbar 0");
            // The first day and first tab are chosen explicitly, so the Contains and
            // DoesNotContain checks below are about that one day.
            Ui.Step("item agendaTabs 0");
            Ui.WaitFor("#presentation_title \"Workshop: securing your API\"");
            var day = Ui.Screen();
            Assert.Contains("#presentation_title \"Welcome and keynote\"", day);
            Assert.DoesNotContain("Closing remarks", day);

            Ui.Step("tap \"Workshop: securing your API\"");
            Ui.WaitFor("#speakerName \"Priya Raman\"");
            // An earlier run may have left the talk booked; it is removed first so the add dialog
            // below is shown.
            if (Ui.Screen().Contains("#btnAddToSchedule \"Remove from schedule\""))
            {
                Ui.Step("tap btnAddToSchedule");
                Ui.Step("tap alert_dialog_btn_ok");
                Ui.WaitFor("#btnAddToSchedule \"Add to schedule\"");
            }
            Assert.Contains("Add this presentation to your schedule?", Ui.Step("tap btnAddToSchedule"));
            Ui.Step("tap alert_dialog_btn_ok");
            Ui.WaitFor("#btnAddToSchedule \"Remove from schedule\"");

            // A ScheduleID other than 0 shows the local row got the server's key after sending.
            Assert.Contains(await new ScheduleRepository().GetItemsAsync(), x => x.PresentationID == 4 && x.ScheduleID != 0);
            Assert.Contains(await ServerScheduleAsync(), x => x.PresentationID == 4);

            Ui.Open("My schedule");
            Ui.Step("item scheduleTabs 0");
            Ui.WaitFor("#tv_title \"Workshop: securing your API\"");
        }

        /// <summary>
        /// Checks both save refusals and that neither attempt stores the meeting.
        /// </summary>
        [Fact]
        public async Task MeetingOutsideTheConferenceOrEndingBeforeItStartsIsRefused()
        {
            Ui.Open("My schedule");
            NewMeeting("Terrace " + id);
            // A name that matches nobody leaves none of the earlier suggestions.
            Assert.DoesNotContain("\"Tomas Berg\"", Ui.Step("type autocomplete Zq"));
            Ui.Step("type autocomplete Tom");
            Ui.Step("item autocomplete 0");
            Ui.Step("tap etDate");
            // 2027-06-20 lies outside the conference days, which gives the first refusal.
            Ui.Step("type android:date_picker 2027-06-20");
            Ui.Step("button positive");
            Ui.Step("menu action_save");
            Ui.WaitFor("The date is outside the conference");

            // The picked day kept the times; an end just after midnight moves the start to half an
            // hour before it, which the form refuses as it reads the start later than the end.
            Ui.Step("tap etEndTime");
            Ui.Step("type android:time_picker 00:10");
            var form = Ui.Step("button positive");
            Assert.Contains("#etStartTime \"23:40\"", form);
            Assert.Contains("#txtDuration \"30 min\"", form);
            Ui.Step("menu action_save");
            Ui.WaitFor("The start must be before the end");

            // Neither refused save may leave a row behind with this run's location.
            Assert.DoesNotContain(await new ScheduleRepository().GetItemsAsync(), x => x.Location == "Terrace " + id);
            // Leaves the unsaved form so later tests start from the screens.
            Ui.Step("back");
        }

        /// <summary>
        /// Walks a meeting through create, edit and delete, checking the device and the server
        /// after each step.
        /// </summary>
        [Fact]
        public async Task MeetingSavedEditedAndDeletedIsStoredAndSent()
        {
            Ui.Open("My schedule");
            Ui.Step("item scheduleTabs 1");
            NewMeeting("Lobby " + id);
            // The third reminder choice, stored below as Reminder 10.
            Ui.Step("item spReminder 2");
            // A meeting left behind by an earlier run overlaps; it is saved anyway.
            if (Ui.Step("menu action_save").Contains("It overlaps"))
                Ui.Step("tap alert_dialog_btn_ok");
            var saved = Ui.WaitFor("#tv_place \"Lobby " + id + "\"");
            // It starts with the day's first talk, 9:00 in Prague; the alarm goes 10 minutes before.
            Assert.Contains("Reminder #", saved);
            // 09:00 minus 10 minutes is 08:50 in Prague, which in June is UTC+2, so 06:50 UTC.
            Assert.Contains("at 2027-06-11 06:50 UTC", saved);

            var meeting = (await new ScheduleRepository().GetItemsAsync()).Single(x => x.Location == "Lobby " + id);
            // Checks the picked delegate (ID 2), the reminder, and the start shown in the event's
            // local time in a single comparison.
            Assert.Equal((2, 10, "09:00"), (meeting.DelegateID, meeting.Reminder, meeting.DateFromEventLocal.Value.ToString("HH:mm")));
            Assert.NotEqual(0, meeting.ScheduleID);
            Assert.Contains(await ServerScheduleAsync(), x => x.ScheduleID == meeting.ScheduleID && x.Location == "Lobby " + id);

            Ui.Step("tap \"Lobby " + id + "\"");
            Ui.WaitFor("#etLocation \"Lobby " + id + "\"");
            Ui.Step("type etLocation Hall " + id);
            Ui.Step("menu action_save");
            Ui.WaitFor("#tv_place \"Hall " + id + "\"");
            // The edit must update the same server record (same ScheduleID), not add a new one.
            Assert.Contains(await ServerScheduleAsync(), x => x.ScheduleID == meeting.ScheduleID && x.Location == "Hall " + id);

            Ui.Step("tap \"Hall " + id + "\"");
            Ui.WaitFor("#action_delete");
            Assert.Contains("Delete this meeting?", Ui.Step("menu action_delete"));
            Ui.Step("tap alert_dialog_btn_ok");
            // Deleting returns to My schedule, which is awaited before checking that the meeting
            // is gone from the screen, the repository and the server.
            Ui.WaitFor("#mainToolbar \"My schedule\"");
            Assert.DoesNotContain("Hall " + id, Ui.Screen());
            Assert.DoesNotContain(await new ScheduleRepository().GetItemsAsync(), x => x.ID == meeting.ID);
            Assert.DoesNotContain(await ServerScheduleAsync(), x => x.ScheduleID == meeting.ScheduleID);
        }

        /// <summary>
        /// Times a reminder through ScheduleService and ReminderService directly and checks that
        /// deleting the entry stops a reminder that is still pending.
        /// </summary>
        [Fact]
        public async Task ReminderDueNowShowsItsNotificationUnlessTheEntryIsDeletedFirst()
        {
            Ui.EnsureSignedIn();
            var schedule = new ScheduleService(new Online(), new ReminderService(Android.App.Application.Context));
            // One minute ahead, with a reminder one minute before: due within a second.
            var entry = new Schedule { PresentationID = 8, Location = "Gate " + id, Reminder = 1 };
            // Start 61 s ahead minus a 1-minute reminder puts the alarm about 1 s from now.
            entry.DateFromUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 61;

            await schedule.SaveAsync(entry);
            // Waits with a longer limit of 10, since the notification comes from the alarm rather
            // than from a tap.
            Ui.WaitFor("[notification] Starting soon: Gate " + id, 10);

            // A fresh start time sets the alarm about 1 s ahead again; the delete right after must
            // cancel it.
            entry.DateFromUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 61;
            await schedule.SaveAsync(entry);
            // Relies on SaveAsync having filled entry.ID.
            await schedule.DeleteAsync(entry.ID);
            // Waits past the due time so a reminder that was not cancelled would have shown by the
            // screen check.
            Thread.Sleep(2000);
            Assert.DoesNotContain("[notification] Starting soon: Gate " + id, Ui.Screen());
        }
    }
}
