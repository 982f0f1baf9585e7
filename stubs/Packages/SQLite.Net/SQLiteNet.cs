// Stand-in for the SQLite.Net-PCL package (not served here): the members the app calls, each handed
// on to sqlite-net-pcl.
using System;

namespace SQLite.Net.Interop
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4,
        NoMutex = 0x8000, FullMutex = 0x10000,
        SharedCache = 0x20000, PrivateCache = 0x40000,
    }

    /// <summary>The native library's global calls.</summary>
    public class SQLiteApi
    {
        public void Initialize() => SQLitePCL.raw.sqlite3_initialize();
        public void Shutdown() => SQLitePCL.raw.sqlite3_shutdown();
    }

    public interface ISQLitePlatform
    {
        SQLiteApi SQLiteApi { get; }
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroidN : Interop.ISQLitePlatform
    {
        static SQLitePlatformAndroidN() => SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        public Interop.SQLiteApi SQLiteApi { get; } = new Interop.SQLiteApi();
    }
}

namespace SQLite.Net
{
    public class SQLiteConnectionString
    {
        public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks,
            Interop.SQLiteOpenFlags openFlags = Interop.SQLiteOpenFlags.ReadWrite | Interop.SQLiteOpenFlags.Create)
        {
            DatabasePath = databasePath;
            StoreDateTimeAsTicks = storeDateTimeAsTicks;
            OpenFlags = openFlags;
        }

        public string DatabasePath { get; }
        public bool StoreDateTimeAsTicks { get; }
        public Interop.SQLiteOpenFlags OpenFlags { get; }

        internal SQLite.SQLiteConnectionString ToSqliteNet() =>
            new SQLite.SQLiteConnectionString(DatabasePath, (SQLite.SQLiteOpenFlags)OpenFlags, StoreDateTimeAsTicks);
    }

    /// <summary>
    /// The connection that the async connection runs on. Tables are created with the implicit
    /// auto-increment "ID" key, which is how entities carry their primary key.
    /// </summary>
    public class SQLiteConnectionWithLock
    {
        internal SQLite.SQLiteConnectionWithLock Inner;

        /// <summary>
        /// The platform argument is ignored and no database is opened here, unlike SQLite.Net-PCL,
        /// whose connection opens when constructed; Inner stays null until the async connection's
        /// GetConnection sets it, so calling Lock or CreateTable before that throws.
        /// </summary>
        public SQLiteConnectionWithLock(Interop.ISQLitePlatform platform, SQLiteConnectionString connectionString)
        {
            ConnectionString = connectionString;
        }

        public SQLiteConnectionString ConnectionString { get; }

        public IDisposable Lock() => Inner.Lock();

        public CreateTableResult CreateTable<T>() =>
            Inner.CreateTable<T>(CreateFlags.ImplicitPK | CreateFlags.AutoIncPK);
    }
}

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection : SQLite.SQLiteAsyncConnection
    {
        readonly Net.SQLiteConnectionWithLock connection;

        SQLiteAsyncConnection(Net.SQLiteConnectionWithLock connection) : base(connection.ConnectionString.ToSqliteNet())
        {
            this.connection = connection;
        }

        public SQLiteAsyncConnection(Func<Net.SQLiteConnectionWithLock> connectionFactory) : this(connectionFactory())
        {
        }

        public new Net.SQLiteConnectionWithLock GetConnection()
        {
            connection.Inner = base.GetConnection();
            return connection;
        }
    }
}

namespace SQLite.Net.Attributes
{
    public class IgnoreAttribute : SQLite.IgnoreAttribute { }
    public class IndexedAttribute : SQLite.IndexedAttribute { }
    public class UniqueAttribute : SQLite.UniqueAttribute { }
}
