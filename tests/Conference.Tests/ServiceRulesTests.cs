/*
 * Checks rules of the shared services that need no server answer: when a sync may run, what
 * offline calls return and keep, how errors are stored and uploaded, how event days are counted,
 * and how meetings, free time and presentations are ordered and grouped. Each test starts from an
 * empty database through DatabaseTest and seeds the rows it needs straight into the repositories.
 * Offline makes each service see no connection, and the fixed UTC times from May keep the day
 * arithmetic independent of the current date; only the presentation test builds its times from the
 * present clock.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using Xunit;
using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Tests
{
    public class ServiceRulesTests : DatabaseTest
    {
        /// <summary>
        /// Never connected; the network-activity flag is a plain property that nothing reads here.
        /// </summary>
        class Offline : IConnectivity
        {
            public bool IsConnected => false;
            public bool IsDoingNetworkActivity { get; set; }
        }

        [Fact]
        public void SyncRunsAtMostEveryFiveMinutes()
        {
            var service = new DataService(null, new Offline(), null);

            // Without a previous sync the service runs; after 200 s it does not, and after 400 s
            // it does, which fits a 300-second limit.
            Assert.True(service.ShouldRun(null));
            Assert.False(service.ShouldRun(DateTime.UtcNow.AddSeconds(-200).FromDateTimeToUnixTime()));
            Assert.True(service.ShouldRun(DateTime.UtcNow.AddSeconds(-400).FromDateTimeToUnixTime()));
        }

        [Fact]
        public async Task OfflineCallsKeepLocalDataAndReportTheirResult()
        {
            var offline = new Offline();
            var notes = new NoteService(offline);
            // Saving offline stores the note marked dirty, and the sync attempt reports false.
            await notes.SaveAsync(new Note { Title = "later" });
            Assert.True(Assert.Single(await notes.NoteRepo.GetItemsAsync()).IsDirty);
            Assert.False(await notes.SyncNotesWithServerAsync());

            Assert.Null(await new PollService(offline).GetPollAsync(1));
            // An offline poll gives null and an offline full sync gives Failed, with no exception
            // in either case.
            Assert.Equal(SyncResult.Failed, await new DataService(null, offline, null).RunAsync(forceRun: true));

            // A token is stored directly, so the checks below have a sign-in to keep.
            await new AuthRepository().InsertAsync(new Auth { AccessToken = "a" });
            await Assert.ThrowsAsync<NoInternetException>(() => new AuthService(offline).LogoutAsync());
            // The logout that could not reach the server leaves the stored token, so the app still
            // counts as signed in.
            Assert.True(await new AuthService(offline).IsAuthAsync());
        }

        [Fact]
        public async Task ErrorsAreStoredForUploadButExpectedFailuresAreNot()
        {
            // The first two exceptions count as expected failures and store nothing; the third
            // error, the empty "Sync" error and the warning make three rows.
            LogService.Error(this, new NoInternetException());
            LogService.Error(this, new OperationCanceledException());
            LogService.Error(this, new InvalidOperationException("boom"));
            LogService.Error("Sync", "");
            LogService.Warning(this, "slow");

            // Waits for three rows, since the logs are stored without being awaited.
            var logs = (await WaitForLogsAsync(3)).ToList();
            // An error's Tag holds the class name of the object passed in.
            var error = logs.Single(x => x.Tag == nameof(ServiceRulesTests));
            Assert.Contains("boom", error.Message);
            Assert.True(error.IsDirty);
            // An empty message is stored as this fixed text.
            Assert.Equal("empty message - by conference", logs.Single(x => x.Tag == "Sync").Message);
            var warning = logs.Single(x => x.Type == LogEnum.Warning);
            // A warning keeps the tag in Message and the text in Description, the reverse of an
            // error's layout.
            Assert.Equal((nameof(ServiceRulesTests), "slow"), (warning.Message, warning.Description));
        }

        [Fact]
        public async Task ErrorLogsWhoseUploadFailsAreKeptForTheNextTry()
        {
            // An unsent error marked dirty, next to an old warning that is not dirty.
            await new LogRepository().InsertAsync(new Log { Type = LogEnum.Error, Message = "unsent", IsDirty = true, DateUnix = 1 });
            await new LogRepository().InsertAsync(new Log { Type = LogEnum.Warning, Message = "old", DateUnix = 1 });

            // Online, but no server answers these tests: the upload fails.
            await new LogService(new Online()).SyncExceptionsAsync();

            // The failed upload keeps the dirty error, while the old warning is still removed.
            Assert.Equal("unsent", Assert.Single(await new LogRepository().GetItemsAsync()).Message);
        }

        /// <summary>
        /// E.g. May(2, 9) gives 2 May 2024 09:00 UTC in Unix seconds.
        /// </summary>
        static long May(int day, int hour, int minute = 0) => new DateTimeOffset(2024, 5, day, hour, minute, 0, TimeSpan.Zero).ToUnixTimeSeconds();

        /// <summary>1 May 09:00 to 3 May 08:00 UTC: the last day ends earlier in the day than the first starts.</summary>
        static async Task SeedEventAsync()
        {
            await new EventRepository().InsertAsync(new Event { StartDateUnix = May(1, 9), EndDateUnix = May(3, 8), TimeZoneIANA = "UTC" });
            await new DelegateRepository().InsertAsync(new Delegate { DelegateID = 1, FirstName = "Ann" });
        }

        [Fact]
        public async Task EventDaysAreCalendarDaysWhateverTheTimeOfDay()
        {
            await SeedEventAsync();
            var events = new EventService(new Offline());

            // 1 May 09:00 to 3 May 08:00 spans only 47 hours, yet it counts as three days, 1, 2
            // and 3 May.
            Assert.Equal(3, (await events.EventRepo.GetEventAsync()).DayCount);
            Assert.Equal(3, await events.GetDayCountAsync());
            // The event is over, so its last day is the nearest.
            Assert.Equal(2, await events.GetNearestDayAsync());
            // 2 May 08:00 falls before the event's 09:00 start time, yet it still belongs to 2
            // May's day, so days follow the date rather than 24-hour spans from the start.
            Assert.Equal(2, await events.GetPresentationDayAsync(new DateTime(2024, 5, 2, 8, 0, 0)));
        }

        [Fact]
        public async Task MeetingClashesAndFreeTimeFollowTheDaysBookings()
        {
            await SeedEventAsync();
            var schedule = new ScheduleService(new Offline(), new Reminders());
            // Both talks are on 2 May and stored as EventDay 1, the day GetFreeTimeAsync(1) asks
            // for below.
            await new PresentationRepository().InsertAsync(new Presentation { PresentationID = 1, EventDay = 1, StartDateUnix = May(2, 9), EndDateUnix = May(2, 10), TimeZoneIANA = "UTC" });
            await new PresentationRepository().InsertAsync(new Presentation { PresentationID = 2, EventDay = 1, StartDateUnix = May(2, 16), EndDateUnix = May(2, 17), TimeZoneIANA = "UTC" });
            // A long meeting with a short one inside it.
            await schedule.ScheduleRepo.InsertAsync(new Schedule { DelegateID = 1, DateFromUnix = May(2, 10), DateToUnix = May(2, 13), TimeZoneIANA = "UTC" });
            // 11:00 to 11:30 lies wholly inside the 10:00 to 13:00 meeting.
            await schedule.ScheduleRepo.InsertAsync(new Schedule { DelegateID = 1, DateFromUnix = May(2, 11), DateToUnix = May(2, 11, 30), TimeZoneIANA = "UTC" });

            // On the second day, earlier in the day than the event's 09:00 start.
            Assert.True(await schedule.IsOverlappingAsync(new DateTime(2024, 5, 2, 8, 30, 0), new DateTime(2024, 5, 2, 10, 30, 0)));
            // The free window spans the day's talks, 09:00 to 17:00, minus the 10:00 to 13:00
            // meeting, which gives two gaps; the nested meeting adds no split, and the talks
            // themselves block no time.
            var free = await schedule.GetFreeTimeAsync(1);
            Assert.Equal(new[] { "09:00-10:00", "13:00-17:00" }, free.Select(x => x.DateFrom.ToString("HH:mm") + "-" + x.DateTo.ToString("HH:mm")));
        }

        [Fact]
        public async Task TalksStillOnComeFirstAndTalksWithoutSessionAreGrouped()
        {
            // A zone where it is now between 12:00 and 13:00, so the times below stay on one day.
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Etc/GMT names have the sign reversed: at 15:xx UTC this gives "Etc/GMT+3", local
            // 12:xx, and at 05:xx UTC it gives "Etc/GMT-7", also local 12:xx; the +0 format
            // section turns zero into "+0".
            var zone = $"Etc/GMT{DateTimeOffset.FromUnixTimeSeconds(now).Hour - 12:+0;-0;+0}";
            await new EventRepository().InsertAsync(new Event { StartDateUnix = now, EndDateUnix = now, TimeZoneIANA = zone });
            var repo = new PresentationRepository();
            // One ended an hour ago; the other ends on the full hour after the next one.
            await repo.InsertAsync(new Presentation { PresentationID = 1, Title = "past", StartDateUnix = now - 7200, EndDateUnix = now - 3600, TimeZoneIANA = zone });
            // Integer division rounds now down to the current hour; e.g. at 12:40 local this talk
            // runs 13:00 to 14:00, and "past" ran 10:40 to 11:40.
            await repo.InsertAsync(new Presentation { PresentationID = 2, Title = "next", StartDateUnix = now / 3600 * 3600 + 3600, EndDateUnix = now / 3600 * 3600 + 7200, TimeZoneIANA = zone });
            var presentations = new PresentationService(new Offline());

            var list = await presentations.GetPresentationListAsync(onlyToday: false);
            // "next" is listed before "past", so a talk not yet over comes before one that has
            // ended.
            Assert.Equal(new[] { "next", "past" }, list.Select(x => x.Title));

            // Neither has its session stored, as a break without one.
            Assert.Equal(2, (await presentations.GetGroupedPresentationsBySessionAsync(list)).Count);
            // Grouping by stream also gives two groups for the two talks.
            Assert.Equal(2, (await presentations.GetGroupedPresentationsByStreamsAsync(list)).Count);
        }

        /// <summary>
        /// Polls up to 50 times, 20 ms apart, and returns as soon as the count is reached; after
        /// that it returns whatever is stored, so the caller's assertions report the shortfall.
        /// </summary>
        static async Task<System.Collections.Generic.List<Log>> WaitForLogsAsync(int count)
        {
            // LogService stores without waiting for the insert.
            for (var i = 0; i < 50; i++)
            {
                var logs = await new LogRepository().GetItemsAsync();
                if (logs.Count >= count)
                    return logs;
                await Task.Delay(20);
            }
            return await new LogRepository().GetItemsAsync();
        }
    }
}
