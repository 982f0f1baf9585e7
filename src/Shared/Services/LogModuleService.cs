using System;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Microsoft.AppCenter.Analytics;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
	public class LogModuleService
	{
		public const string TAG = "coLogModuleService";
		public const string URL_LOGMODULE = "https://api.conference-backend.example//api/conference/logmodule";

		static object syncLocker = new object();
		static bool isSyncing = false;

		public LogModuleRepository LogModuleRepo { get; set; }
		IConnectivity connectivityManager;

		UserRepository UserRepo { get; set; }

		public LogModuleService(IConnectivity connectivityManager) : this(connectivityManager, new LogModuleRepository(), new UserRepository())
		{ }

		public LogModuleService(IConnectivity connectivityManager, LogModuleRepository logModuleRepo, UserRepository userRepo)
		{
			this.connectivityManager = connectivityManager;
			this.LogModuleRepo = logModuleRepo;
			this.UserRepo = userRepo;
		}

		/// <summary>
		/// Returns false when offline, when another upload is running, or on any failure. Returns
		/// true when nothing is dirty or the upload and the removal of the sent records both finished.
		/// </summary>
		public async Task<bool> SyncWithServerAsync()
		{
			if (!connectivityManager.IsConnected)
				return false;

			// The flag is static and checked and set under the lock, so only one upload runs
			// across all instances.
			lock (syncLocker)
			{
				if (isSyncing)
					return false;
				isSyncing = true;
			}

			try
			{
				if (!connectivityManager.IsConnected)
					return false;

				// We are going to send the changed infos to the server
				var data = (await LogModuleRepo.GetItemsAsync()).Where(x => x.IsDirty).ToList();
				if(data.Count == 0)
					return true;

				using (var client = new ApiClient(this.connectivityManager))
				{
					// If this throws, the catch returns false and the local records stay for a
					// later sync.
					await client.PostAsync(URL_LOGMODULE, data, true, true);
				}

				// Now we need to delete the sent records; ones added meanwhile wait for the next sync
				foreach (var item in data)
					await LogModuleRepo.DeleteAsync(item.ID);
				return true;
			}
			catch (Exception ex)
			{
				LogService.Error(TAG, ex);
				return false;
			}
			finally
			{
				// Runs on every exit, including early returns and exceptions; otherwise every
				// later sync would return false.
				isSyncing = false;
			}
		}

		public async Task InsertAsync(ModuleType moduleType)
		{
			try
			{
				var user = await UserRepo.GetUserAsync();
				// Without a signed-in user the visit is neither tracked nor stored.
				if (user == null)
					return;

				// This runs before the insert, so the visit is reported even if storing it fails.
				Analytics.TrackEvent("visit: " + moduleType.ToString());
				await LogModuleRepo.InsertAsync(new Model.LogModule()
				{
					DateUnix = DateTime.Now.FromLocalTimeToUnixTime(true),
					Module = moduleType,
					UserID = user.UserID,
					RecordType = RecordType.None,
					IsDirty = true
				});
			}
			catch(Exception ex)
			{
				LogService.Error(this, ex);
			}
		}

		public async Task InsertAsync(ModuleType moduleType, RecordType recordType, int recordID)
		{
			try
			{
				var user = await UserRepo.GetUserAsync();
				if (user == null)
					return;

				await LogModuleRepo.InsertAsync(new Model.LogModule()
				{
					DateUnix = DateTime.Now.FromLocalTimeToUnixTime(true),
					Module = moduleType,
					UserID = user.UserID,
					RecordType = recordType,
					RecordID = recordID,
					IsDirty = true
				});
			}
			catch (Exception ex)
			{
				LogService.Error(this, ex);
			}
		}
	}
}
