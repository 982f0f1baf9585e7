using System;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using Xunit;

namespace Conference.Tests
{
    public class ServiceRulesTests : DatabaseTest
    {
        class Offline : IConnectivity
        {
            public bool IsConnected => false;
            public bool IsDoingNetworkActivity { get; set; }
        }

        [Fact]
        public void SyncRunsAtMostEveryFiveMinutes()
        {
            var service = new DataService(null, new Offline(), null);

            Assert.True(service.ShouldRun(null));
            Assert.False(service.ShouldRun(DateTime.UtcNow.AddSeconds(-200).FromDateTimeToUnixTime()));
            Assert.True(service.ShouldRun(DateTime.UtcNow.AddSeconds(-400).FromDateTimeToUnixTime()));
        }

        [Fact]
        public async Task OfflineCallsKeepLocalDataAndReportTheirResult()
        {
            var offline = new Offline();
            var notes = new NoteService(offline);
            await notes.SaveAsync(new Note { Title = "later" });
            Assert.True(Assert.Single(await notes.NoteRepo.GetItemsAsync()).IsDirty);
            Assert.False(await notes.SyncNotesWithServerAsync());

            Assert.Null(await new PollService(offline).GetPollAsync(1));
            Assert.Equal(SyncResult.Failed, await new DataService(null, offline, null).RunAsync(forceRun: true));

            await new AuthRepository().InsertAsync(new Auth { AccessToken = "a" });
            await Assert.ThrowsAsync<NoInternetException>(() => new AuthService(offline).LogoutAsync());
            Assert.True(await new AuthService(offline).IsAuthAsync());
        }

        [Fact]
        public async Task ErrorsAreStoredForUploadButExpectedFailuresAreNot()
        {
            LogService.Error(this, new NoInternetException());
            LogService.Error(this, new OperationCanceledException());
            LogService.Error(this, new InvalidOperationException("boom"));
            LogService.Error("Sync", "");
            LogService.Warning(this, "slow");

            var logs = (await WaitForLogsAsync(3)).ToList();
            var error = logs.Single(x => x.Tag == nameof(ServiceRulesTests));
            Assert.Contains("boom", error.Message);
            Assert.True(error.IsDirty);
            Assert.Equal("empty message - by conference", logs.Single(x => x.Tag == "Sync").Message);
            var warning = logs.Single(x => x.Type == LogEnum.Warning);
            Assert.Equal((nameof(ServiceRulesTests), "slow"), (warning.Message, warning.Description));
        }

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
