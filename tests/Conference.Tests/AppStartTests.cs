using System.IO;
using Android.Host;
using Xunit;

namespace Conference.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartedAppReadsItsVersionFromTheManifest()
        {
            Device.Start(typeof(App), null, Path.Combine(Path.GetTempPath(), "conference-app-" + System.Guid.NewGuid().ToString("N")));
            Device.Settle();

            Assert.Equal("1", App.VersionCode);
            Assert.Equal("1.0", App.VersionName);
            Assert.Equal(28, App.Version);
        }
    }
}
