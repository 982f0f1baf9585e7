using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Conference.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Conference.Tests
{
    /// <summary>
    /// The app keeps its data under HOME (the app's files folder on Android): every test run gets
    /// a fresh temporary one, and each test starts from an empty database.
    /// </summary>
    public abstract class DatabaseTest : IAsyncLifetime
    {
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "conference-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
        }

        public virtual async Task InitializeAsync()
        {
            await Database.Connection.DeleteAllAsync<Shared.Model.Log>();
            await Database.ClearDatabaseAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;
    }
}
