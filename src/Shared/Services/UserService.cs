/*
 * Keeps the signed-in user's locally stored profile in step with the conference backend, and
 * handles device registration, photo upload, position reports, login, logout and data export. The
 * repositories come in through the constructor, or the short constructor builds defaults, and each
 * network call opens its own ApiClient inside a using block. SyncUserWithServerAsync is the
 * central path: it fetches the server profile, inserts or overwrites the local copy, rebuilds the
 * delegate's tag and industry links, stores the user ID in Settings and then refreshes the cached
 * photo. UpdateAsync and UpdatePhotoAsync push changes to the server first and then run that sync.
 * A static flag shared by all instances stops two syncs from running at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.ViewModel;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class UserService
    {
        public const string TAG = "coUserService";
        /// <summary>
        /// Base profile endpoint: GET returns the server copy of the user, PUT sends edits, and the
        /// device register and unregister calls append their own sub-paths to it.
        /// </summary>
        public const string URL = "https://api.conference-app.example//api/conference/profile";
		public const string URL_TIME = "https://api.conference-app.example//api/conference/profile/time";
        public const string URL_DEVICE = "https://api.conference-app.example//api/conference/profile/device";
        public const string URL_PHOTO = "https://api.conference-app.example//api/conference/profile/photo";
        public const string URL_LOGIN = "https://api.conference-app.example//api/conference/profile/login";
        public const string URL_LOGOUT = "https://api.conference-app.example//api/conference/profile/logout";
		public const string URL_POSITION = "https://api.conference-app.example//api/conference/profile/position";
        public const string URL_EXPORT = "https://api.conference-app.example//api/conference/profile/export";

		/// <summary>
		/// Passed to every ApiClient, and checked directly before a sync or a photo upload.
		/// </summary>
		IConnectivity connectivityManager = null;

		public UserRepository UserRepo { get; set; }
        FileService FileService { get; set; }

        DelegateRepository DelegateRepo { get; set; }
        DelegateTagRepository DelegateTagRepo { get; set; }
        DelegateIndustryRepository DelegateIndustryRepo { get; set; }

        /// <summary>
        /// Builds default repositories and a FileService that share the same connectivity manager.
        /// </summary>
        public UserService(IConnectivity connectivityManager) : this(connectivityManager, new UserRepository(), new DelegateRepository(), new DelegateTagRepository(), new DelegateIndustryRepository(), new FileService(connectivityManager))
        {

        }

        public UserService(IConnectivity connectivityManager, UserRepository userRepo, DelegateRepository delegateRepo, DelegateTagRepository delegateTagRepo, DelegateIndustryRepository delegateIndustryRepo, FileService fileService)
        {
            this.connectivityManager = connectivityManager;
            UserRepo = userRepo;
            DelegateRepo = delegateRepo;
            DelegateTagRepo = delegateTagRepo;
            DelegateIndustryRepo = delegateIndustryRepo;
            FileService = fileService;
        }

        /// <summary>
        /// Does nothing and returns null, with no network call, when no local user exists;
        /// otherwise the server's response replaces the passed device, and its DeviceID is stored
        /// on the local user.
        /// </summary>
        public async Task<UserDevice> SaveDeviceAsync(UserDevice device)
        {
            var user = await UserRepo.GetUserAsync();

            if (user != null)
            {
				using (var client = new ApiClient(connectivityManager))
				{

					device = await client.PostAsync<UserDevice>(URL + "/device/register", device, true, true);
				}

                //save DeviceID locally
                user.DeviceID = device.DeviceID;
                await UserRepo.SaveAsync(user);

                return device;
            }

            return null;
        }

        /// <summary>
        /// Returns at once when the stored ID already matches; otherwise it registers the new
        /// device first and only then unregisters the old one.
        /// </summary>
        public async Task EnsureDeviceAsync(UserDevice device)
        {
            var user = await UserRepo.GetUserAsync();
            if (user != null)
            {
                if (user.DeviceID == device.DeviceID)
                    return;

                // Read before SaveDeviceAsync stores the new ID, so the previous registration can
                // still be removed afterwards.
                var oldDeviceID = user.DeviceID;
                await SaveDeviceAsync(device);
                if (!string.IsNullOrWhiteSpace(oldDeviceID))
                {
                    await DeleteDeviceAsync(oldDeviceID);
                }
            }
        }

        /// <summary>
        /// Unregisters the ID stored on the local user, and does nothing when there is no user or
        /// no stored ID.
        /// </summary>
        public async Task DeleteDeviceAsync()
        {
            User user = await UserRepo.GetUserAsync();
            if (user != null && !string.IsNullOrWhiteSpace(user.DeviceID))
            {
                await DeleteDeviceAsync(user.DeviceID);
            }
        }

        public async Task DeleteDeviceAsync(string deviceID)
        {
			using (var client = new ApiClient(connectivityManager))
			{
				await client.PostAsync<string>(URL + "/device/unregister", deviceID, true, true);
			}
        }

        /// <summary>
        /// Static, so the lock and the flag are shared by every UserService instance in the
        /// process.
        /// </summary>
        static object syncLocker = new object();
        static bool isSyncing = false;

        /// <summary>
        /// Returns the local copy unchanged when offline, when another sync is already running, or
        /// when any step fails; failures are logged rather than thrown.
        /// </summary>
        public async Task<User> SyncUserWithServerAsync()
        {
            User localUser = await UserRepo.GetUserAsync();
            if (!connectivityManager.IsConnected)
                return localUser;

            // The check and the set happen together under the lock so only one caller gets
            // through; the flag carries that claim across the awaits that follow, since a lock
            // cannot span an await.
            lock(syncLocker)
            {
                if (isSyncing)
                    return localUser;

                isSyncing = true;
            }
            
            try
            {
                User serverUser = null;
                
				using (var client = new ApiClient(connectivityManager))
				{
					serverUser = await client.GetAsync<User>(URL);
				}

                // Throwing here routes to the catch below, which logs and returns the local copy.
                if (serverUser == null)
                    throw new Exception("User was not found");

                //if local doesnt exist, save download user from server and save
                if (localUser == null)
                {
                    // A first-time user is inserted as received; the tag and industry links are
                    // not rebuilt in this branch.
                    localUser = serverUser;
                    await UserRepo.InsertAsync(localUser);
                }
                else //update local user with the server
                {
                    // Copied field by field, so local-only values such as DeviceID,
                    // PictureLocalPath and PictureLastDownloadedUnix survive the sync.
                    localUser.TitlePrefix = serverUser.TitlePrefix;
                    localUser.FirstName = serverUser.FirstName;
                    localUser.MiddleName = serverUser.MiddleName;
                    localUser.LastName = serverUser.LastName;
                    localUser.TitlePostfix = serverUser.TitlePostfix;
                    localUser.Email = serverUser.Email;
                    localUser.Phone = serverUser.Phone;

                    localUser.Picture = serverUser.Picture;
                    localUser.PicturePath = serverUser.PicturePath;
                    localUser.PictureChangedUnix = serverUser.PictureChangedUnix;

                    localUser.CompanyName = serverUser.CompanyName;
                    localUser.JobTitle = serverUser.JobTitle;
                    localUser.About = serverUser.About;

                    localUser.LinkedIn = serverUser.LinkedIn;
                    localUser.LinkedInUri = serverUser.LinkedInUri;
                    localUser.Twitter = serverUser.Twitter;
                    localUser.TwitterUri = serverUser.TwitterUri;
                    localUser.Xing = serverUser.Xing;
                    localUser.Facebook = serverUser.Facebook;
                    localUser.FacebookUri = serverUser.FacebookUri;
                    localUser.GooglePlus = serverUser.GooglePlus;
                    localUser.Website = serverUser.Website;

                    await UserRepo.UpdateAsync(localUser);

                    // Each of these throws ArgumentNullException if the server sent a null list,
                    // which the catch then logs.
                    await UpdateTagsAsync(localUser.UserID, serverUser.Tags);
                    await UpdateIndustriesIamAsync(localUser.UserID, serverUser.IndustriesIam);
                    await UpdateIndustriesIamInterestedAsync(localUser.UserID, serverUser.IndustriesIamInterestedIn);
                }

                // Set only after the local store has succeeded.
                Settings.UserID = localUser.UserID;

                //user has photo path, but maybe user's photo was deleted in admin portal
                //or photo was changed in admin portal
                await DownloadPhotoAsync(localUser);


                return localUser;
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                return localUser;
            }
            finally
            {
                // Cleared in finally so a failed sync does not block every later one.
                isSyncing = false;
            }
        }

        /// <summary>
        /// Downloads only when PicturePath is set and PictureChangedUnix is newer than the last
        /// download, or nothing was downloaded yet; for example, changed 200 and last downloaded
        /// 100 triggers a download, while 200 and 200 does not. The user is saved on every path
        /// except a failed download.
        /// </summary>
        private async Task DownloadPhotoAsync(Model.User user)
        {
            //photo was changed or deleted
            if (!string.IsNullOrWhiteSpace(user.PicturePath) && user.PictureChangedUnix != null && (user.PictureLastDownloadedUnix == null || (user.PictureChangedUnix.Value > user.PictureLastDownloadedUnix.Value)))
            {
                // Asks the server for a 200 by 200 image and saves it under a fresh file name each
                // time.
                user.PictureLocalPath = await FileService.DownloadPictureAsync("https://api.conference-app.example/" + user.PicturePath + "&w=200&h=200", GetFilename(user));

                //if file was not downloaded, leave the stored user untouched
                if (user.PictureLocalPath == null)
                    return;

                // Recorded only after a successful download, so a failed attempt is retried on the
                // next sync.
                user.PictureLastDownloadedUnix = user.PictureChangedUnix.Value;
            }
            else if (string.IsNullOrWhiteSpace(user.PicturePath))
            {
                //reset/delete user picture locally 
                user.PictureLocalPath = null;
            }

            // Also runs when the picture is unchanged, saving the user once more after the sync's
            // field copy.
            await UserRepo.SaveAsync(user);
        }

        /// <summary>
        /// The extension comes from Picture, with .jpg as the fallback; for example, Picture
        /// "me.png" with ID 3 and UserID 42 gives "user_3_42_" plus five GUID characters plus
        /// ".png". A name with no extension yields an empty extension, and an invalid path leaves
        /// .jpg.
        /// </summary>
        private string GetFilename(User user)
        {
            var ext = ".jpg";

            try
            {
                ext = !string.IsNullOrWhiteSpace(user.Picture) ? System.IO.Path.GetExtension(user.Picture) : ".jpg";
            }
            catch
            {

            }

            return $"user_{user.ID}_{user.UserID}_{Guid.NewGuid().ToString().Substring(0, 5)}{ext}";
        }

        /// <summary>
        /// Local changes are written only when the server answers true; the sync afterwards pulls
        /// back any values the server altered, and its errors are swallowed.
        /// </summary>
        public async Task UpdateAsync(User user)
        {
			using (var client = new ApiClient(connectivityManager))
			{
				var success = await client.PutAsync<bool>(URL, user);

				if (success)
				{
					await UserRepo.SaveAsync(user);
					await UpdateTagsAsync(user.UserID, user.Tags);
					await UpdateIndustriesIamAsync(user.UserID, user.IndustriesIam);
					await UpdateIndustriesIamInterestedAsync(user.UserID, user.IndustriesIamInterestedIn);

					try
					{
						await SyncUserWithServerAsync();
					}
					catch { }
				}
			}
        }

        /// <summary>
        /// Replaces all tag links of the user's delegate: every existing row is deleted, then one
        /// row is saved per selected ID, so an empty list clears them and a duplicated ID gives
        /// duplicate rows. Does nothing when the user has no delegate.
        /// </summary>
        async Task UpdateTagsAsync(int userID, List<int> selectedTagIDs)
        {
            if (selectedTagIDs == null)
                throw new ArgumentNullException(nameof(selectedTagIDs));

            var del = await DelegateRepo.GetByUserIdAsync(userID);

            if (del == null)
                return;

            var delegateTags = await DelegateTagRepo.GetByDelegateID(del.DelegateID);
            if (delegateTags == null)
                throw new NullReferenceException(nameof(delegateTags));

            foreach (var t in delegateTags)
            {
                await DelegateTagRepo.DeleteAsync(t.ID);
            }

            foreach (var tagId in selectedTagIDs)
            {
                var delegateTag = new DelegateTag()
                {
                    TagID = tagId,
                    DelegateID = del.DelegateID
                };
                await DelegateTagRepo.SaveAsync(delegateTag);
            }
        }

        async Task UpdateIndustriesIamAsync(int userID, List<int> selectedIndustries)
        {
            if (selectedIndustries == null)
                throw new ArgumentNullException(nameof(selectedIndustries));

            var del = await DelegateRepo.GetByUserIdAsync(userID);

            if (del == null)
                return;

            // Filtering by Type lets the Iam rows be replaced without touching the IamInterestedIn
            // rows of the same delegate.
            var delegateIndustries = (await DelegateIndustryRepo.GetByDelegateID(del.DelegateID)).Where(x => x.Type == DelegateIndustryType.Iam).ToList();
            if (delegateIndustries == null)
                throw new NullReferenceException(nameof(delegateIndustries));

            foreach (var t in delegateIndustries)
            {
                await DelegateIndustryRepo.DeleteAsync(t.ID);
            }

            foreach (var industryId in selectedIndustries)
            {
                var delegateIndustry = new DelegateIndustry()
                {
                    IndustryID = industryId,
                    DelegateID = del.DelegateID,
                    Type = DelegateIndustryType.Iam
                };
                await DelegateIndustryRepo.SaveAsync(delegateIndustry);
            }
        }

        /// <summary>
        /// Same replace-all pattern as UpdateIndustriesIamAsync, limited to IamInterestedIn rows.
        /// </summary>
        async Task UpdateIndustriesIamInterestedAsync(int userID, List<int> selectedIndustries)
        {
            if (selectedIndustries == null)
                throw new ArgumentNullException(nameof(selectedIndustries));

            var del = await DelegateRepo.GetByUserIdAsync(userID);

            if (del == null)
                return;

            // Only IamInterestedIn rows are selected, so the Iam rows stay in place.
            var delegateIndustries = (await DelegateIndustryRepo.GetByDelegateID(del.DelegateID)).Where(x => x.Type == DelegateIndustryType.IamInterestedIn).ToList();
            if (delegateIndustries == null)
                throw new NullReferenceException(nameof(delegateIndustries));

            foreach (var t in delegateIndustries)
            {
                await DelegateIndustryRepo.DeleteAsync(t.ID);
            }

            foreach (var industryId in selectedIndustries)
            {
                var delegateIndustry = new DelegateIndustry()
                {
                    IndustryID = industryId,
                    DelegateID = del.DelegateID,
                    Type = DelegateIndustryType.IamInterestedIn
                };
                await DelegateIndustryRepo.SaveAsync(delegateIndustry);
            }
        }

		/// <summary>
		/// Returns the value the server reports from its time endpoint.
		/// </summary>
		public async Task<long> GetServerTimeAsync()
		{
			using (var client = new ApiClient(connectivityManager))
			{
				return await client.GetAsync<long>(URL_TIME);
			}
		}

		/// <summary>
		/// Returns null when offline; otherwise it uploads the image, then runs a full sync, which
		/// downloads the new photo and supplies its local path.
		/// </summary>
		public async Task<string> UpdatePhotoAsync(string base64String)
		{
			if(!connectivityManager.IsConnected)
				return null;

			using (var client = new ApiClient(connectivityManager))
			{
				await client.PostAsync<string>(URL_PHOTO, base64String, true, true);
			}

			var user = await SyncUserWithServerAsync();

			return user.PictureLocalPath;
		}

		public async Task LoginAsync(LoginViewModel vm)
		{
			using (var client = new ApiClient(connectivityManager))
			{
				await client.PutAsync<LoginViewModel>(URL_LOGIN, vm);
			}
		}

		/// <summary>
		/// Sends the stored device ID, or an empty string when there is none, so the logout request
		/// is made either way.
		/// </summary>
		public async Task LogoutAsync()
		{
			string deviceID = string.Empty;

            var user = await UserRepo.GetUserAsync();
            if (user != null && !string.IsNullOrWhiteSpace(user.DeviceID))
            {
                deviceID = user.DeviceID;
            }

			using (var client = new ApiClient(connectivityManager))
			{
				await client.PutAsync<string>(URL_LOGOUT, deviceID, true);
			}
		}

        /// <summary>
        /// True only when a local user exists and has a LastSynced value.
        /// </summary>
        public async Task<bool> IsSyncedAsync()
        {
            var user = await UserRepo.GetUserAsync();
            if (user == null)
                return false;

            return user.LastSynced != null;
        }

		/// <summary>
		/// Position reports are sent only when a local user exists and has location sharing
		/// enabled.
		/// </summary>
		public async Task UpdatePositionAsync(long x, long y)
		{
            var user = await UserRepo.GetUserAsync();
            if (user == null || !user.IsShareLocationEnabled)
                return;

			using (var client = new ApiClient(connectivityManager))
			{
				await client.PostAsync(URL_POSITION, new PositionViewModel
				{
					X = x,
					Y = y
				}, true, true);
			}
		}

        /// <summary>
        /// Returns the string the server gives for the export endpoint.
        /// </summary>
        public async Task<string> GetExportDataLink()
        {
            using (var client = new ApiClient(connectivityManager))
			{
				return await client.GetAsync<string>(URL_EXPORT);
			}
        }
    }
}
