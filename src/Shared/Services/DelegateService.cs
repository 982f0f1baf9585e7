/*
 * Keeps a local store of conference people, delegates and speakers alike, in step with a server
 * API and reads them back for display. The two sync methods fetch a list from the server,
 * optionally limited to changes since a timestamp, and merge it into the local delegate rows in
 * two passes. After each merge they refresh the row's photo, tag links and industry links through
 * private helpers. Static flags, checked and set under per-kind lock objects, make a second
 * speaker sync or delegate sync return false while one is already running in any instance. Read
 * methods load repository rows, mark the signed-in user's row and join tags or industries into
 * view models, while lead methods change leads on the server and mirror the lead flag locally.
 */
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Thought.vCards;
using Conference.Shared.ViewModel;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class DelegateService
    {
        public const string TAG = "coDelegateService";

        /// <summary>
        /// Built from ApiClient.ApiUrl at compile time, so each URL is a constant.
        /// </summary>
        public const string URL_DELEGATE = ApiClient.ApiUrl + "/api/conference/delegate";
        public const string URL_SPEAKER = ApiClient.ApiUrl + "/api/conference/speaker";
        public const string URL_ACTIVE_USERS = ApiClient.ApiUrl + "/api/conference/user/active";
        /// <summary>
        /// Ends with a slash, so RemoveLeadAsync appends a user ID directly and CreateLeadAsync
        /// produces ".../lead/?code=...".
        /// </summary>
        public const string URL_LEAD = ApiClient.ApiUrl + "/api/conference/lead/";

        /// <summary>
        /// Static, so these guards span every DelegateService instance; each lock only covers the
        /// check-and-set of its matching flag.
        /// </summary>
        private static object syncLockerSpeaker = new object();
        private static object syncLockerDelegate = new object();
        /// <summary>
        /// True while a sync of that kind runs; set inside the lock and cleared in the sync's
        /// finally block.
        /// </summary>
        private static bool isSyncingSpeaker = false;
        private static bool isSyncingDelegate = false;

        private IConnectivity connectivityManager;
        public DelegateRepository DelegateRepo { get; set; }
        public DelegateGroupRepository DelegateGroupRepo { get; set; }
        public DelegateTagRepository DelegateTagRepo { get; set; }
        public TagRepository TagRepo { get; set; }
        public DelegateIndustryRepository DelegateIndustryRepo { get; set; }
        public IndustryRepository IndustryRepo { get; set; }
        public UserRepository UserRepo { get; set; }
        private FileService FileService { get; set; }


        /// <summary>
        /// Convenience constructor that creates fresh repositories and a FileService sharing the
        /// same connectivity manager.
        /// </summary>
        public DelegateService(IConnectivity connectivityManager) : this(connectivityManager,
            new DelegateRepository(),
            new DelegateGroupRepository(),
            new DelegateTagRepository(),
            new TagRepository(),
            new DelegateIndustryRepository(),
            new IndustryRepository(),
            new UserRepository(),
            new FileService(connectivityManager)
        )
        {
        }

        /// <summary>
        /// Full constructor, so callers can supply their own repositories and file service.
        /// </summary>
        public DelegateService(IConnectivity connectivityManager,
            DelegateRepository delegateRepo,
            DelegateGroupRepository delegateGroupRepo,
            DelegateTagRepository delegateTagRepo,
            TagRepository tagRepo,
            DelegateIndustryRepository delegateIndustryRepo,
            IndustryRepository industryRepo,
            UserRepository userRepo,
            FileService fileService)
        {
            this.connectivityManager = connectivityManager;
            this.DelegateRepo = delegateRepo;
            this.DelegateGroupRepo = delegateGroupRepo;
            this.DelegateTagRepo = delegateTagRepo;
            this.TagRepo = tagRepo;
            this.DelegateIndustryRepo = delegateIndustryRepo;
            this.IndustryRepo = industryRepo;
            this.FileService = fileService;
            this.UserRepo = userRepo;
        }

        /// <summary>
        /// Loads every local delegate and optionally marks those whose UserID is in the server's
        /// active-user list. It then filters by exact company name when one is given, flags the
        /// signed-in user and sorts by last name. IsActive is only ever set to true here, and the
        /// active check runs before the company filter, so the server call is made even when the
        /// filter leaves nothing.
        /// </summary>
        public async Task<List<Model.Delegate>> GetPeopleAsync(bool checkActive = false, string company = "")
        {
            var delegates = await this.DelegateRepo.GetItemsAsync();

            if (checkActive)
            {
                var result = await GetActiveUsersAsync();
                foreach (var activeUserID in result)
                {
                    // Only the first row with a matching UserID is marked for each active ID.
                    Model.Delegate delegateItem = delegates.Where(x => x.UserID == activeUserID).FirstOrDefault();
                    if (delegateItem != null)
                    {
                        delegateItem.IsActive = true;
                    }
                }
            }

            // String equality is ordinal and case-sensitive; an empty or whitespace company means
            // no filtering.
            if (!string.IsNullOrWhiteSpace(company))
            {
                delegates = delegates.Where(x => x.CompanyName == company).ToList();
            }

            var user = await this.UserRepo.GetUserAsync();
            // At most one row, the first whose UserID equals the stored user's, is marked as
            // current.
            Model.Delegate del = delegates.Where(x => x.UserID == user.UserID).FirstOrDefault();
            if (del != null)
            {
                del.IsCurrentUser = true;
            }

            // OrderBy is a stable sort, so delegates with the same last name keep repository
            // order.
            return delegates.OrderBy(x => x.LastName).ToList();
        }

        /// <summary>
        /// Builds one MeetMeViewModel per delegate, in last-name order, carrying every tag linked
        /// to it through DelegateTag rows, each marked Selected. A link whose TagID has no Tag row
        /// is skipped. Example: delegate 7 has links to tags 3 and 9, but only tag 3 exists, so it
        /// gets one tag entry.
        /// </summary>
        public async Task<List<MeetMeViewModel>> GetPeopleAsync_WithTags()
        {
            var viewModels = new List<MeetMeViewModel>();
            var tags = await this.TagRepo.GetItemsAsync();
            var delegates = await this.DelegateRepo.GetItemsAsync();
            var delegateTags = await DelegateTagRepo.GetItemsAsync();
            var user = await this.UserRepo.GetUserAsync();
            Model.Delegate del = delegates.Where(x => x.UserID == user.UserID).FirstOrDefault();
            if (del != null)
            {
                del.IsCurrentUser = true;
            }

            delegates = delegates.OrderBy(x => x.LastName).ToList();

            foreach (var item in delegates)
            {
                var viewModel = new MeetMeViewModel();
                viewModel.Delegate = item;

                // Scans the whole link list once per delegate, so the work grows with delegates
                // times links.
                var myDelegateTags = delegateTags.Where(x => x.DelegateID == item.DelegateID).ToList();
                foreach (var myTag in myDelegateTags)
                {
                    var matchingTags = tags.Where(x => x.TagID == myTag.TagID);
                    if (matchingTags.Count() > 0)
                    {
                        // If several Tag rows share the TagID, only the first one is used.
                        var tag = matchingTags.FirstOrDefault();
                        viewModel.Tags.Add(new DelegateTagViewModel()
                        {
                            Name = tag.Title,
                            TagID = tag.TagID,
                            Selected = true
                        });
                    }
                }

                viewModels.Add(viewModel);
            }

            return viewModels;
        }
        
        // GetPeopleAsync_WithIndustries
        public async Task<List<IndustryViewModel>> GetPeopleAsync_WithIndustries()
        {
            // Same shape as GetPeopleAsync_WithTags but joins industries, and the view models are
            // filled only from links of type Iam.
            var viewModels = new List<IndustryViewModel>();
            var industries = await this.IndustryRepo.GetItemsAsync();
            var delegates = await this.DelegateRepo.GetItemsAsync();
            var delegateIndustries = await DelegateIndustryRepo.GetItemsAsync();
            var user = await this.UserRepo.GetUserAsync();
            Model.Delegate del = delegates.Where(x => x.UserID == user.UserID).FirstOrDefault();
            if (del != null)
            {
                del.IsCurrentUser = true;
            }
            delegates = delegates.OrderBy(x => x.LastName).ToList();

            foreach (var item in delegates)
            {
                var industryViewModel = new IndustryViewModel();
                industryViewModel.Delegate = item;

                // IamInterestedIn links are left out, so an industry a delegate is only interested
                // in never appears here.
                var myDelegateIndustries = delegateIndustries.Where(x => x.DelegateID == item.DelegateID)
                    .Where(x => x.Type == DelegateIndustryType.Iam).ToList();

                foreach (var myDelegateIndustry in myDelegateIndustries)
                {
                    var myIndustry = industries.Where(x => x.IndustryID == myDelegateIndustry.IndustryID).FirstOrDefault();
                    if (myIndustry != null)
                    {
                        industryViewModel.Industries.Add(new DelegateIndustryViewModel()
                        {
                            Name = myIndustry.Title,
                            IndustryID = myIndustry.IndustryID,
                            Selected = true
                        });
                    }
                }

                viewModels.Add(industryViewModel);
            }

            return viewModels;
        }

        /// <summary>
        /// Returns null when no local row has the DelegateID or when no user is stored, even if the
        /// delegate exists. Without checkActiveState, IsActive keeps its stored value.
        /// </summary>
        public async Task<Model.Delegate> GetDelegateAsync(int delegateID, bool checkActiveState)
        {
            var del = await this.DelegateRepo.GetByDelegateIdAsync(delegateID);
            if (del == null)
                return null;

            if (checkActiveState)
            {
                // Any exception from the server check is treated as inactive instead of being
                // passed to the caller.
                try
                {
                    del.IsActive = await IsUserActiveAsync(del.UserID);
                }
                catch (Exception x)
                {
                    del.IsActive = false;
                }
            }

            var user = await this.UserRepo.GetUserAsync();
            if (user == null)
                return null;
            // Sets the flag to true or false, unlike the list methods, which only set it to true.
            del.IsCurrentUser = (user.UserID == del.UserID);

            return del;
        }

       public async Task<Model.Delegate> GetDelegateByUserIDAsync(int userID)
        {
            return await this.DelegateRepo.GetByUserIdAsync(userID);
        }

        /// <summary>
        /// Returns false when offline, when another speaker sync is running, or when any step
        /// throws. It returns true after both merge passes finish. Local rows are matched to server
        /// items by DelegateID across all local rows, not only speakers.
        /// </summary>
        public async Task<bool> SyncSpeakersWithServerAsync(DataServiceLogger logger = null, long? lastSync = null, bool skipFiles = false)
        {
            if (!connectivityManager.IsConnected)
                return false;

            lock (syncLockerSpeaker)
            {
                if (isSyncingSpeaker)
                {
                    return false;
                }
                isSyncingSpeaker = true;
            }

            // The try starts only after the flag is set, so the finally block clears it on every
            // exit, including exceptions.
            try
            {
                var serverSpeakers = new List<Model.Delegate>();
                using (var client = new ApiClient(connectivityManager))
                {
                    var url = URL_SPEAKER;
                    // Example: lastSync 1500000000 gives ".../speaker?lastChange=1500000000", so
                    // only changed records come back.
                    if (lastSync != null)
                    {
                        url += $"?lastChange={lastSync.Value}";
                    }

                    serverSpeakers = await client.GetAsync<List<Model.Delegate>>(url);
                }

                var deviceSpeakers = await this.DelegateRepo.GetItemsAsync();

                int counter = 0;
                // totalCount is the server item count, but counter only advances for merged or
                // inserted items, so it ends at the number of non-deleted server items.
                int totalCount = serverSpeakers.Count;
                if (logger != null)
                {
                    logger.LogProgress(ModuleType.Speaker, counter, totalCount);
                }

                // First pass over local rows. A row missing from the response, whether unchanged
                // since lastSync or not in this feed, is kept and only its photo is refreshed.
                foreach (var item in deviceSpeakers)
                {
                    var serverItem = serverSpeakers.Where(x => x.DelegateID == item.DelegateID).FirstOrDefault();

                    if (serverItem == null)
                    {
                        if (!skipFiles)
                        {
                            await DownloadPhotoAsync(item);
                        }
                        continue;
                    }

                    // Deleted on the server: the local photo file and row are removed. The server
                    // item stays in the list, but the second pass skips deleted items.
                    if (serverItem.Status == RecordStatus.Deleted)
                    {
                        if (!string.IsNullOrWhiteSpace(item.PictureLocalPath))
                        {
                            this.FileService.DeleteFile(item.PictureLocalPath);
                        }
                        await this.DelegateRepo.DeleteAsync(item.ID);
                        continue;
                    }

                    // Copies server fields onto the local row but keeps its local ID,
                    // PictureLocalPath and PictureLastDownloadedUnix, so DownloadPhotoAsync can
                    // compare the new change time against the last download.
                    item.IsDirty = false;
                    item.TitlePrefix = serverItem.TitlePrefix;
                    item.FirstName = serverItem.FirstName;
                    item.MiddleName = serverItem.MiddleName;
                    item.LastName = serverItem.LastName;
                    item.TitlePostfix = serverItem.TitlePostfix;
                    item.Email = serverItem.Email;
                    item.Phone = serverItem.Phone;
                    item.Picture = serverItem.Picture;
                    item.PicturePath = serverItem.PicturePath;
                    item.PictureChangedUnix = serverItem.PictureChangedUnix;
                    item.CompanyName = serverItem.CompanyName;
                    item.JobTitle = serverItem.JobTitle;
                    item.About = serverItem.About;
                    item.LinkedIn = serverItem.LinkedIn;
                    item.LinkedInUri = serverItem.LinkedInUri;
                    item.Twitter = serverItem.Twitter;
                    item.TwitterUri = serverItem.TwitterUri;
                    item.Xing = serverItem.Xing;
                    item.Facebook = serverItem.Facebook;
                    item.FacebookUri = serverItem.FacebookUri;
                    item.GooglePlus = serverItem.GooglePlus;
                    item.Website = serverItem.Website;
                    item.SponsorID = serverItem.SponsorID;
                    // Forced to true whatever the server sent; the delegate sync forces false, so
                    // a row present in both feeds ends with the value from whichever sync ran
                    // last.
                    item.IsSpeaker = true;
                    item.IsLead = serverItem.IsLead;
                    item.LeadCreatedUnix = serverItem.LeadCreatedUnix;
                    item.Tags = serverItem.Tags;

                    // Dropping the matched item leaves only server items without a local row for
                    // the insert pass below.
                    serverSpeakers.Remove(serverItem);
                    // The row is saved before the photo download and tag sync; DownloadPhotoAsync
                    // saves again when it changes picture fields.
                    await this.DelegateRepo.SaveAsync(item);
                    if (!skipFiles)
                    {
                        await DownloadPhotoAsync(item);
                    }
                    await this.SyncDelegateTagsAsync(item);
                    await this.SyncDelegateIndustriesAsync(item);

                    if (logger != null)
                    {
                        logger.LogProgress(ModuleType.Speaker, ++counter, totalCount);
                    }
                }
                // Second pass inserts server items that had no local row. IsSpeaker is not forced
                // here and keeps the value from the server payload.
                foreach (var item in serverSpeakers)
                {
                    if (item.Status == RecordStatus.Deleted)
                        continue;

                    item.IsDirty = false;
                    await this.DelegateRepo.SaveAsync(item);
                    if (!skipFiles)
                    {
                        await DownloadPhotoAsync(item);
                    }
                    await this.SyncDelegateTagsAsync(item);
                    await this.SyncDelegateIndustriesAsync(item);

                    if (logger != null)
                    {
                        logger.LogProgress(ModuleType.Speaker, ++counter, totalCount);
                    }
                }

                return true;
            }
            catch (Exception x)
            {
                // Rows saved before the failure stay saved; the caller only sees false.
                LogService.Error(this, x);
                return false;
            }
            finally
            {
                isSyncingSpeaker = false;
            }
        }

        /// <summary>
        /// Downloads a 200x200 picture only when the row has a PicturePath and PictureChangedUnix
        /// is newer than PictureLastDownloadedUnix, or nothing was downloaded yet. Example: changed
        /// 200 and last downloaded 150 means download, while equal values skip it. A null
        /// PictureChangedUnix never downloads.
        /// </summary>
        private async Task DownloadPhotoAsync(Model.Delegate del)
        {
            if (!string.IsNullOrWhiteSpace(del.PicturePath))
            {
                if (del.PictureChangedUnix != null &&
                    (del.PictureLastDownloadedUnix == null ||
                    del.PictureChangedUnix.Value > del.PictureLastDownloadedUnix.Value))
                {
                    // The size parameters are appended with '&' straight after PicturePath.
                    var pictureUri = ApiClient.ApiUrl + del.PicturePath + "&w=200&h=200";
                    del.PictureLocalPath = await this.FileService.DownloadPictureAsync(pictureUri, GetFilename(del));
                    // When the download returns null, the timestamp is not advanced, so the next
                    // sync tries again.
                    if (del.PictureLocalPath != null)
                    {
                        del.PictureLastDownloadedUnix = del.PictureChangedUnix.Value;
                        await this.DelegateRepo.SaveAsync(del);
                    }
                }

            }
            else
            {
                if (string.IsNullOrWhiteSpace(del.PicturePath))
                {
                    // Without a server path the local path is cleared and saved; the old file is
                    // not deleted here.
                    del.PictureLocalPath = null;
                    await DelegateRepo.SaveAsync(del);
                }
            }
        }

        /// <summary>
        /// Builds a unique file name from the local ID, the DelegateID and five characters of a new
        /// Guid, with the extension taken from Picture. Example: ID 4, DelegateID 120 and Picture
        /// "me.png" give "delegate_4_120_xxxxx.png". A Picture without an extension gives no
        /// extension, and an exception from Path.GetExtension falls back to ".jpg".
        /// </summary>
        private string GetFilename(Model.Delegate del)
        {
            var extension = ".jpg";
            try
            {
                extension = !string.IsNullOrWhiteSpace(del.Picture) ? Path.GetExtension(del.Picture) : ".jpg";
            }
            catch { }
            return $"delegate_{del.ID}_{del.DelegateID}_{Guid.NewGuid().ToString().Substring(0, 5)}{extension}";
        }

        /// <summary>
        /// Same two-pass merge as SyncSpeakersWithServerAsync, but against the delegate endpoint,
        /// reporting under ModuleType.Delegate and using its own lock and flag, so a speaker sync
        /// and a delegate sync can run at the same time. Unlike the speaker merge, it does not copy
        /// SponsorID.
        /// </summary>
        public async Task<bool> SyncDelegatesWithServerAsync(DataServiceLogger logger = null, long? lastSync = null, bool skipFiles = false)
        {
            if (!connectivityManager.IsConnected)
                return false;

            lock (syncLockerDelegate)
            {
                if (isSyncingDelegate)
                {
                    return false;
                }
                isSyncingDelegate = true;
            }

            try
            {
                var serverDelegates = new List<Model.Delegate>();
                using (var client = new ApiClient(connectivityManager))
                {
                    var url = URL_DELEGATE;
                    if (lastSync != null)
                    {
                        url += $"?lastChange={lastSync.Value}";
                    }

                    serverDelegates = await client.GetAsync<List<Model.Delegate>>(url);
                }

                var deviceDelegates = await this.DelegateRepo.GetItemsAsync();

                int counter = 0;
                int totalCount = serverDelegates.Count;
                if (logger != null)
                {
                    logger.LogProgress(ModuleType.Delegate, counter, totalCount);
                }

                foreach (var item in deviceDelegates)
                {
                    var serverItem = serverDelegates.Where(x => x.DelegateID == item.DelegateID).FirstOrDefault();

                    if (serverItem == null)
                    {
                        if (!skipFiles)
                        {
                            await DownloadPhotoAsync(item);
                        }
                        continue;
                    }

                    if (serverItem.Status == RecordStatus.Deleted)
                    {
                        if (!string.IsNullOrWhiteSpace(item.PictureLocalPath))
                        {
                            this.FileService.DeleteFile(item.PictureLocalPath);
                        }
                        await this.DelegateRepo.DeleteAsync(item.ID);
                        continue;
                    }

                    item.IsDirty = false;
                    item.TitlePrefix = serverItem.TitlePrefix;
                    item.FirstName = serverItem.FirstName;
                    item.MiddleName = serverItem.MiddleName;
                    item.LastName = serverItem.LastName;
                    item.TitlePostfix = serverItem.TitlePostfix;
                    item.Email = serverItem.Email;
                    item.Phone = serverItem.Phone;
                    item.Picture = serverItem.Picture;
                    item.PicturePath = serverItem.PicturePath;
                    item.PictureChangedUnix = serverItem.PictureChangedUnix;
                    item.CompanyName = serverItem.CompanyName;
                    item.JobTitle = serverItem.JobTitle;
                    item.About = serverItem.About;
                    item.LinkedIn = serverItem.LinkedIn;
                    item.LinkedInUri = serverItem.LinkedInUri;
                    item.Twitter = serverItem.Twitter;
                    item.TwitterUri = serverItem.TwitterUri;
                    item.Xing = serverItem.Xing;
                    item.Facebook = serverItem.Facebook;
                    item.FacebookUri = serverItem.FacebookUri;
                    item.GooglePlus = serverItem.GooglePlus;
                    item.Website = serverItem.Website;
                    // Forced to false for every row merged from this feed.
                    item.IsSpeaker = false;
                    item.IsLead = serverItem.IsLead;
                    item.LeadCreatedUnix = serverItem.LeadCreatedUnix;
                    item.Tags = serverItem.Tags;

                    serverDelegates.Remove(serverItem);
                    await this.DelegateRepo.SaveAsync(item);
                    if (!skipFiles)
                    {
                        await DownloadPhotoAsync(item);
                    }
                    await this.SyncDelegateTagsAsync(item);
                    await this.SyncDelegateIndustriesAsync(item);

                    if (logger != null)
                    {
                        logger.LogProgress(ModuleType.Delegate, ++counter, totalCount);
                    }
                }
                // Inserts unmatched server delegates; as in the speaker sync, IsSpeaker is not
                // overridden here.
                foreach (var item in serverDelegates)
                {
                    if (item.Status == RecordStatus.Deleted)
                        continue;

                    item.IsDirty = false;
                    await this.DelegateRepo.SaveAsync(item);
                    if (!skipFiles)
                    {
                        await DownloadPhotoAsync(item);
                    }
                    await this.SyncDelegateTagsAsync(item);
                    await this.SyncDelegateIndustriesAsync(item);

                    if (logger != null)
                    {
                        logger.LogProgress(ModuleType.Delegate, ++counter, totalCount);
                    }
                }

                return true;
            }
            catch (Exception x)
            {
                LogService.Error(this, x);
                return false;
            }
            finally
            {
                isSyncingDelegate = false;
            }
        }

        /// <summary>
        /// Reconciles the stored DelegateTag rows with del.Tags, which it consumes. A null Tags
        /// means no change, while an empty one deletes every link. Example: Tags [1,2] with stored
        /// links to 2 and 5 keeps 2, deletes 5 and inserts 1.
        /// </summary>
        private async Task SyncDelegateTagsAsync(Model.Delegate del)
        {
            if (del.Tags == null)
                return;

            var existingDelegateTags = await DelegateTagRepo.GetByDelegateID(del.DelegateID);
            foreach (var existingDelegateTag in existingDelegateTags)
            {
                if (del.Tags != null && del.Tags.Contains(existingDelegateTag.TagID))
                {
                    // Removing the kept ID leaves only new IDs in del.Tags for the insert loop
                    // below.
                    del.Tags.Remove(existingDelegateTag.TagID);
                }
                else
                {
                    await DelegateTagRepo.DeleteAsync(existingDelegateTag.ID);
                }
            }

            if (del.Tags != null)
            {
                foreach (var tagId in del.Tags)
                {
                    var delegateTag = new DelegateTag()
                    {
                        DelegateID = del.DelegateID,
                        TagID = tagId
                    };
                    await DelegateTagRepo.SaveAsync(delegateTag);
                }
            }
        }
        
        /// <summary>
        /// Reconciles the stored industry links of both types with IndustriesIam and
        /// IndustriesIamInterestedIn, consuming both lists. Nothing changes only when both lists
        /// are null. If just one is null, every stored link of that type falls to the delete
        /// branch. Example: IndustriesIam [4] and a null interested list delete all IamInterestedIn
        /// links.
        /// </summary>
        private async Task SyncDelegateIndustriesAsync(Model.Delegate del)
        {
            if (del.IndustriesIam == null && del.IndustriesIamInterestedIn == null)
                return;

            var existingDelegateIndustries = await DelegateIndustryRepo.GetByDelegateID(del.DelegateID);
            foreach (var existingDelegateIndustry in existingDelegateIndustries)
            {
                // A link is kept only when its ID is in the list for its own type; the same
                // industry ID in the other list does not save it.
                if ((existingDelegateIndustry.Type == DelegateIndustryType.Iam) && 
                    (del.IndustriesIam != null && del.IndustriesIam.Contains(existingDelegateIndustry.IndustryID)))
                {
                    del.IndustriesIam.Remove(existingDelegateIndustry.IndustryID);
                }
                else if (existingDelegateIndustry.Type == DelegateIndustryType.IamInterestedIn &&
                    (del.IndustriesIamInterestedIn != null && del.IndustriesIamInterestedIn.Contains(existingDelegateIndustry.IndustryID)))
                {
                    del.IndustriesIamInterestedIn.Remove(existingDelegateIndustry.IndustryID);
                }
                else
                {
                    await DelegateIndustryRepo.DeleteAsync(existingDelegateIndustry.ID);
                }
            }

            if (del.IndustriesIam != null)
            {
                foreach (var industryId in del.IndustriesIam)
                {
                    var delegateIndustry = new DelegateIndustry()
                    {
                        DelegateID = del.DelegateID,
                        IndustryID = industryId,
                        Type = DelegateIndustryType.Iam
                    };
                    await DelegateIndustryRepo.SaveAsync(delegateIndustry);
                }
            }

            if (del.IndustriesIamInterestedIn != null)
            {

                foreach (var interestedIn in del.IndustriesIamInterestedIn)
                {
                    var delegateIndustry = new DelegateIndustry()
                    {
                        DelegateID = del.DelegateID,
                        IndustryID = interestedIn,
                        Type = DelegateIndustryType.IamInterestedIn
                    };
                    await DelegateIndustryRepo.SaveAsync(delegateIndustry);
                }
            }
        }

        /// <summary>
        /// Sends the user ID as the id query parameter, for example "?id=42". Exceptions are not
        /// caught here; GetDelegateAsync catches them.
        /// </summary>
        public async Task<bool> IsUserActiveAsync(int userID)
        {
            using (var client = new ApiClient(connectivityManager))
            {
                return await client.GetAsync<bool>(URL_ACTIVE_USERS + "?id=" + userID.ToString());
            }
        }

        /// <summary>
        /// Returns the user IDs the server reports as active; GetPeopleAsync matches them against
        /// Delegate.UserID.
        /// </summary>
        public async Task<List<int>> GetActiveUsersAsync()
        {
            using (var client = new ApiClient(connectivityManager))
            {
                return await client.GetAsync<List<int>>(URL_ACTIVE_USERS);
            }
        }

        /// <summary>
        /// Reads only local rows, newest lead first by LeadCreatedUnix.
        /// </summary>
        public async Task<List<Model.Delegate>> GetLeadsAsync()
        {
            return await DelegateRepo.Table.Where(x => x.IsLead == true).OrderByDescending(x => x.LeadCreatedUnix).ToListAsync();
        }

        /// <summary>
        /// Posts the card's UniqueId, URL-encoded, as the code parameter. The returned integer is
        /// used as a user ID to find the local delegate. If that row exists, it takes the card's
        /// first email and first phone, is flagged as a lead and is stamped with the current UTC
        /// Unix time. With no local row, only the server side changes.
        /// </summary>
        public async Task CreateLeadAsync(vCard card)
        {
            using (var client = new ApiClient(connectivityManager))
            {
                var encoded = WebUtility.UrlEncode(card.UniqueId);

                var leadID = await client.PostAsync<int>(string.Format("{0}?code={1}", URL_LEAD, encoded));

                var del = await DelegateRepo.GetByUserIdAsync(leadID);
                if (del != null)
                {
                    var email = card.EmailAddresses.FirstOrDefault();
                    if (email != null)
                    {
                        del.Email = email.Address;
                    }

                    var phone = card.Phones.FirstOrDefault();
                    if (phone != null)
                    {
                        del.Phone = phone.FullNumber;
                    }
                    del.IsLead = true;

                    del.LeadCreatedUnix = DateTime.UtcNow.FromDateTimeToUnixTime();
                    await DelegateRepo.SaveAsync(del);
                }
            }
        }

        /// <summary>
        /// Returns the server's position only when it was updated less than 120 minutes before
        /// DateTime.UtcNow. Example: updated 90 minutes ago is returned, 130 minutes ago gives
        /// null. Any exception or empty result also gives null.
        /// </summary>
        public async Task<PositionViewModel> GetDelegatePositionAsync(int userId)
        {
            try
            {
                using (var client = new ApiClient(connectivityManager))
                {
                    var url = $"{URL_DELEGATE}/{userId}/position";
                    var result = await client.GetAsync<PositionViewModel>(url);
                    if (result != null)
                    {
                        var lastUpdated = result.LastUpdatedUnix.FromUnixToDateTime();
                        var minutesOld = (DateTime.UtcNow - lastUpdated).TotalMinutes;
                        if (minutesOld < 120)
                        {
                            return result;
                        }
                    }
                    return null;
                }

            }
            catch { return null; }
        }

        /// <summary>
        /// Reads local rows flagged as speakers, in no particular order.
        /// </summary>
        public async Task<List<Model.Delegate>> GetSpeakerAsync()
        {
            return await DelegateRepo.Table.Where(x => x.IsSpeaker == true).ToListAsync();
        }

        /// <summary>
        /// Clears the local lead flag and saves it before the server delete, so a failing server
        /// call leaves the local change in place.
        /// </summary>
        public async Task RemoveLeadAsync(int userId)
        {
                using (var client = new ApiClient(connectivityManager))
                {
                    var del = await DelegateRepo.GetByUserIdAsync(userId);
                    del.IsLead = false;
                    await DelegateRepo.SaveAsync(del);

                    var url = $"{URL_LEAD}{userId}";
                    await client.DeleteAsync(url);

                }
           
        }
    }
}
