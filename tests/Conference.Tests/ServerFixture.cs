using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Conference.Shared.Services;
using Conference.Shared.Model;
using Xunit;

namespace Conference.Tests
{
    /// <summary>
    /// The conference server replacement on 127.0.0.1:443, loaded with the sample event, for the
    /// tests that talk to it (its setup script must have run on this machine).
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        readonly Process server;

        public ServerFixture()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Conference.sln")))
                root = Path.GetDirectoryName(root);
            var folder = Path.Combine(root, "stubs", "ConferenceServer");
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(folder, "bin", "Debug", "net10.0", "ConferenceServer.dll")}\" --data \"{Path.Combine(folder, "sample-event.json")}\""));
            using (var client = new HttpClient())
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetAsync("https://api.conference-app.example/api/conference/profile/time").Result.EnsureSuccessStatusCode();
                        return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            throw new InvalidOperationException("the conference server did not start");
        }

        public void Dispose()
        {
            server.Kill(true);
        }
    }

    /// <summary>
    /// The app started as Android starts it (App, then the launcher activity), on the stand-in
    /// device, in a data folder of its own.
    /// </summary>
    public sealed class AppFixture
    {
        public AppFixture()
        {
            Android.Host.Device.Start(typeof(App), typeof(Screens.Activities.MainActivity), Path.Combine(Path.GetTempPath(), "conference-app-" + Guid.NewGuid().ToString("N")));
            Android.Host.Device.Settle(0.3, 5);
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>, ICollectionFixture<AppFixture>
    {
    }

    public class Online : IConnectivity
    {
        public bool IsConnected => true;
        public bool IsDoingNetworkActivity { get; set; }
    }

    public class Reminders : IReminderService
    {
        public void ScheduleNotification(Schedule schedule)
        {
        }

        public void CancelNotification(int scheduleID)
        {
        }
    }
}
