/*
 * Provides one process-wide SQLite connection to a file in the library directory, wrapped as an
 * async connection. The static constructor opens the file once. The Connection getter creates the
 * model tables the first time it is read and then returns the same singleton. ClearDatabaseAsync
 * empties tables through that singleton. All work goes through one SQLiteConnectionWithLock, so
 * table creation and queries share its lock.
 */
using System;
using System.IO;
using Conference.Shared.Model;
using SQLite.Net;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLite.Net.Platform.XamarinAndroid;
using System.Threading.Tasks;

namespace Conference.Shared
{
	public class Database : SQLiteAsyncConnection
	{
		/// <summary>
		/// Sole instance, built once by the static constructor; every public static member works
		/// through it.
		/// </summary>
		static readonly Database me;
		/// <summary>
		/// Set only on the singleton, after the tables are created, so table creation runs once per
		/// process.
		/// </summary>
		bool initialized = false;

		/// <summary>
		/// Runs once, on first use of the type, so DatabaseFilePath and therefore
		/// Config.LibraryDirectory must already be usable then; an exception here leaves the type
		/// unusable for the rest of the process.
		/// </summary>
		static Database ()
		{
			var plat = new SQLitePlatformAndroidN();
			plat.SQLiteApi.Shutdown();
			plat.SQLiteApi.Initialize();

            // FullMutex opens SQLite in serialized mode, ReadWrite allows writes, and Create makes
            // the file if it is missing, so the first launch starts with an empty database.
            var conn = new SQLiteConnectionWithLock(plat, new SQLiteConnectionString(DatabaseFilePath, false,
                                                    openFlags:SQLite.Net.Interop.SQLiteOpenFlags.FullMutex | SQLite.Net.Interop.SQLiteOpenFlags.ReadWrite | SQLite.Net.Interop.SQLiteOpenFlags.Create));

                      
			// The factory returns the same captured connection on every call, so the async wrapper
			// never opens a second one.
			me = new Database (() => {return conn;});
		}

		protected Database (Func<SQLiteConnectionWithLock> connectionWithLock) : base (connectionWithLock)
		{

		}

		/// <summary>
		/// Recomputed on each read by joining the library directory with the fixed file name.
		/// </summary>
		public static string DatabaseFilePath {
			get { 
				var dbLocation = "ConferenceDB.db3";
				return Path.Combine (Config.LibraryDirectory, dbLocation);
			}
		}

		/// <summary>
		/// Deletes rows table by table, awaiting each call before the next, but keeps the tables
		/// themselves, so the schema stays in place and the initialized flag stays true.
		/// </summary>
		public static async Task ClearDatabaseAsync() {
            await me.DeleteAllAsync<Auth>();
            await me.DeleteAllAsync<Shared.Model.Delegate>();
            await me.DeleteAllAsync<DelegateGroup>();
            await me.DeleteAllAsync<DelegateTag>();
            await me.DeleteAllAsync<DelegateIndustry>();
            await me.DeleteAllAsync<Shared.Model.Event>();
            await me.DeleteAllAsync<Shared.Model.Feedback>();
            await me.DeleteAllAsync<FeedbackResult>();
            await me.DeleteAllAsync<LogModule>();
            await me.DeleteAllAsync<Message>();
            await me.DeleteAllAsync<Recipient>();
            await me.DeleteAllAsync<Note>();
            await me.DeleteAllAsync<Poll>();
            await me.DeleteAllAsync<PollItem>();
            await me.DeleteAllAsync<PollResult>();
            await me.DeleteAllAsync<Shared.Model.Presentation>();
            await me.DeleteAllAsync<PresentationDelegate>();
            await me.DeleteAllAsync<Question>();
            await me.DeleteAllAsync<Schedule>();
            await me.DeleteAllAsync<Session>();
            await me.DeleteAllAsync<Sponsor>();
            await me.DeleteAllAsync<SponsorDocument>();
            await me.DeleteAllAsync<SponsorCategory>();
            await me.DeleteAllAsync<SponsorSponsorCategory>();
            await me.DeleteAllAsync<SponsorSession>();
            await me.DeleteAllAsync<Shared.Model.Stream>();
            await me.DeleteAllAsync<Tag>();
            await me.DeleteAllAsync<Industry>();
		    await me.DeleteAllAsync<User>();
            await me.DeleteAllAsync<HelpItem>();
        }

		/// <summary>
		/// Retrieve the actual database connection.
		/// </summary>
		/// <value>The connection.</value>
		public static SQLiteAsyncConnection Connection {
			// Reading this property is what creates the schema, so code that touches tables should
			// go through it rather than the private singleton.
			get {
				var conn = me.GetConnection();
				// Holding the lock makes the flag check and the table creation one step, so two
				// threads reading at once cannot both run the creates.
				using (conn.Lock()) {
					if (!me.initialized) {
						conn.CreateTable<Auth> ();		
						conn.CreateTable<Shared.Model.Delegate> ();		
						conn.CreateTable<DelegateGroup> ();		
						conn.CreateTable<DelegateTag> ();		
						conn.CreateTable<DelegateIndustry> ();		
						conn.CreateTable<Shared.Model.Event> ();		
						conn.CreateTable<Shared.Model.Feedback> ();		
						conn.CreateTable<FeedbackResult> ();		
						conn.CreateTable<Log> ();		
						conn.CreateTable<LogModule> ();		
						conn.CreateTable<Message> ();		
						conn.CreateTable<Recipient> ();		
						conn.CreateTable<Note> ();		
						conn.CreateTable<Poll> ();		
						conn.CreateTable<PollItem> ();		
						conn.CreateTable<PollResult> ();		
						conn.CreateTable<Presentation> ();		
						conn.CreateTable<PresentationDelegate> ();		
						conn.CreateTable<Question> ();		
						conn.CreateTable<Schedule> ();		
						conn.CreateTable<Session> ();		
						conn.CreateTable<Sponsor> ();
						conn.CreateTable<SponsorDocument>();
						conn.CreateTable<SponsorCategory> ();		
                        conn.CreateTable<SponsorSponsorCategory>();
                        conn.CreateTable<SponsorSession> ();		
						conn.CreateTable<Shared.Model.Stream> ();		
						conn.CreateTable<Tag> ();		
						conn.CreateTable<Industry> ();
						conn.CreateTable<User> ();
                        conn.CreateTable<HelpItem>();
                        // Set only after every create has returned; if one throws, the flag stays
                        // false and the next read tries again.
                        me.initialized = true;
					}
				}
				// Returns the singleton itself, which is already the async connection.
				return me;
			}
		}
	}
}
