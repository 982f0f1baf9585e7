/*
 * Builds sponsor objects for display and keeps the local sponsor and sponsor-category stores in
 * step with the conference server. The read methods load every related table from the repositories
 * and join them in memory by SponsorID, attaching documents, categories, sessions and badges to
 * each sponsor. The two sync methods download a JSON list, update matching local rows, delete or
 * insert the rest, and share one static flag so that only one sync runs at a time across all
 * instances. During a sponsor sync, each saved sponsor's logo may be fetched through FileService
 * and its local path saved back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class SponsorService
    {
        /// <summary>
        /// Checked before every sync and passed on to each ApiClient and to the default
        /// FileService.
        /// </summary>
        IConnectivity connectivityManager;

	    public SponsorRepository SponsorRepo { get; set; }
	    public SponsorCategoryRepository SponsorCategoryRepo { get; set; }
	    public SponsorDocumentRepository SponsorDocumentRepo { get; set; }
	    public SponsorSponsorCategoryRepository SponsorSponsorCategoryRepo { get; set; }
	    public SessionRepository SessionRepo { get; set; }
	    public SponsorSessionRepository SponsorSessionRepo { get; set; }
	    FileService FileService { get; set; }

	    public const string URL_SPONSOR = "https://api.congress-hub.example//api/conference/sponsor";
	    public const string URL_SPONSOR_CATEGORY = "https://api.congress-hub.example//api/conference/sponsorCategory";

	    public const string TAG = "coSponsorService";

        /// <summary>
        /// Static, so the guard covers every SponsorService instance and both sync methods: a
        /// running category sync makes a sponsor sync return false, and the reverse.
        /// </summary>
        private static object syncLocker = new object();
        private static bool isSyncing = false;

        /// <summary>
        /// Builds fresh default repositories and a FileService that shares the same connectivity
        /// manager.
        /// </summary>
        public SponsorService(IConnectivity connectivityManager)
	        : this(connectivityManager, 
			new SponsorRepository(), 
			new SponsorCategoryRepository(),
			new SponsorDocumentRepository(),
			new SponsorSponsorCategoryRepository(),
			new SessionRepository(),
			new SponsorSessionRepository(),
			new FileService(connectivityManager))
	    {
		    
	    }
	    
        public SponsorService(
        	IConnectivity connectivityManager,
        	SponsorRepository sponsorRepo, 
			SponsorCategoryRepository sponsorCategoryRepo,
			SponsorDocumentRepository sponsorDocumentRepo,
			SponsorSponsorCategoryRepository sponsorSponsorCategoryRepo,
			SessionRepository sessionRepo,
			SponsorSessionRepository sponsorSessionRepo,
			FileService fileService)
        {
            this.connectivityManager = connectivityManager;
            SponsorRepo = sponsorRepo;
	        SponsorCategoryRepo = sponsorCategoryRepo;
	        SponsorDocumentRepo = sponsorDocumentRepo;
	        SponsorSponsorCategoryRepo = sponsorSponsorCategoryRepo;
	        SessionRepo = sessionRepo;
	        SponsorSessionRepo = sponsorSessionRepo;
	        FileService = fileService;
        }

	    /// <summary>
	    /// Loads each table once and joins in memory instead of querying per sponsor. Categories
	    /// are sorted by RecordOrder first, so each sponsor's categories and category badges keep
	    /// that order.
	    /// </summary>
	    public async Task<List<Sponsor>> GetSponsorsAsync(bool isMedia)
	    {
		    var sessions = await SessionRepo.GetItemsAsync();
		    var sponsorOriginalCategories = await SponsorCategoryRepo.GetItemsAsync();
		    var sponsorCategories = sponsorOriginalCategories.OrderBy(x => x.RecordOrder).ToList();
		    var sponsors = await SponsorRepo.GetSponsors(isMedia);
		    var sponsorSponsorCategories = await SponsorSponsorCategoryRepo.GetItemsAsync();
		    var sponsorSessions = await SponsorSessionRepo.GetItemsAsync();
		    var documents = await SponsorDocumentRepo.GetItemsAsync();
		    
		    // Badges are appended, so session badges come first and category badges follow in
		    // RecordOrder.
		    foreach (var sponsor in sponsors)
		    {
			    sponsor.SponsorDocuments = documents.Where(x => x.SponsorID == sponsor.SponsorID).ToList();

			    var currentSponsorCategories = sponsorSponsorCategories.Where(x => x.SponsorID == sponsor.SponsorID).Select(x => x.SponsorCategoryID).ToList();
			    sponsor.SponsorCategories = sponsorCategories.Where(x => currentSponsorCategories.Contains(x.SponsorCategoryID)).ToList();

			    var currentSponsorSessions = sponsorSessions.Where(x => x.SponsorID == sponsor.SponsorID).Select(x => x.SessionID).ToList();
			    sponsor.Sessions = sessions.Where(x => currentSponsorSessions.Contains(x.SessionID)).ToList();

			    if (sponsor.Sessions != null)
			    {
				    foreach (var session in sponsor.Sessions)
				    {
					    sponsor.Badges.Add(new BadgeViewModel() { Title = session.Title, Color = session.Color });
				    }
			    }

			    if (sponsor.SponsorCategories != null)
			    {
				    foreach (var category in sponsor.SponsorCategories)
				    {
					    sponsor.Badges.Add(new BadgeViewModel() { Title = category.Title, Color = category.Color });
				    }
			    }
		    }
		    
		    // The final list is sorted by Title, whatever order the repository returned.
		    return sponsors.OrderBy(x => x.Title).ToList();
	    }
	    
	    /// <summary>
	    /// Single-sponsor version of GetSponsorsAsync: the link tables are queried by sponsorID,
	    /// while sessions and categories are still loaded whole and filtered with Contains.
	    /// </summary>
	    public async Task<Sponsor> GetSponsorAsync(int sponsorID)
	    {
		    var sponsor = await SponsorRepo.GetBySponsorIdAsync(sponsorID);
		    var sessions = await SessionRepo.GetItemsAsync();
		    var sponsorOriginalCategories = await SponsorCategoryRepo.GetItemsAsync();
		    var sponsorCategories = sponsorOriginalCategories.OrderBy(x => x.RecordOrder).ToList();
		    var currentSponsorCategories = await SponsorSponsorCategoryRepo.GetBySponsorIdAsync(sponsorID);
		    var currentSponsorSessions = await SponsorSessionRepo.GetBySponsorIdAsync(sponsorID);
		    sponsor.SponsorDocuments = await SponsorDocumentRepo.GetBySponsorIdAsync(sponsorID);
		    sponsor.SponsorCategories = sponsorCategories.Where(x => currentSponsorCategories.Contains(x.SponsorCategoryID)).ToList();
		    sponsor.Sessions = sessions.Where(x => currentSponsorSessions.Contains(x.SessionID)).ToList();

		    if (sponsor.Sessions != null)
		    {
			    foreach (var session in sponsor.Sessions)
			    {
				    sponsor.Badges.Add(new BadgeViewModel() { Title = session.Title, Color = session.Color });
			    }
		    }

		    if (sponsor.SponsorCategories != null)
		    {
			    foreach (var category in sponsor.SponsorCategories)
			    {
				    sponsor.Badges.Add(new BadgeViewModel() { Title = category.Title, Color = category.Color });
			    }
		    }

		    return sponsor;
	    }

	    /// <summary>
	    /// Returns false when offline, when another sync holds the flag, or when the download or a
	    /// save throws. The exception is logged, and the flag is cleared in finally.
	    /// </summary>
	    public async Task<bool> SyncSponsorCategoriesWithServerAsync(long? lastSync = null)
	    {
		    if (!connectivityManager.IsConnected)
		    {
			    return false;
		    }

		    // The check and the set happen together under the lock, so two callers cannot both see
		    // false and start. The early return here is outside the try, so the flag another
		    // caller holds is not cleared.
		    lock (syncLocker)
		    {
			    if (isSyncing)
			    {
				    return false;
			    }
			    isSyncing = true;
		    }

		    try
		    {
			    List<SponsorCategory> serverSponsorCategories;
			    using (ApiClient client = new ApiClient(connectivityManager))
			    {
				    var url = URL_SPONSOR_CATEGORY;
				    // With lastSync the server is asked only for changes since that value, so the
				    // list may omit unchanged categories.
				    if (lastSync != null)
				    {
					    url += string.Format("?lastChange={0}", (long)lastSync);
				    }
				    serverSponsorCategories = await client.GetAsync<List<SponsorCategory>>(url, true, false);
			    }

			    var localCategories = await SponsorCategoryRepo.GetItemsAsync();

			    foreach (var item in localCategories)
			    {
				    var found = serverSponsorCategories.Where(x => x.SponsorCategoryID == item.SponsorCategoryID).FirstOrDefault();
				    if (found != null)
				    {
					    item.IsDirty = false;
					    item.RecordOrder = found.RecordOrder;
					    item.Title = found.Title;
						item.Color = found.Color;
					    // Matched server items are removed so the later loop inserts only
					    // categories that are not yet stored locally.
					    serverSponsorCategories.Remove(found);
					    await SponsorCategoryRepo.SaveAsync(item);
				    }
					else
					{
						// Deletion happens only on a full sync. On a delta sync, an absent
						// category may simply be unchanged.
						if (lastSync == null)
						{
							//regular sync and there is no sponsor category so remove local one
							await SponsorCategoryRepo.DeleteAsync(item.ID);
						}
					}
			    }

			    // Whatever is left in the server list had no local match and is saved as new,
			    // marked clean.
			    foreach (var item in serverSponsorCategories)
			    {
				    item.IsDirty = false;
				    await SponsorCategoryRepo.SaveAsync(item);
			    }

			    return true;
		    }
		    catch (Exception ex)
		    {
			    LogService.Error(this, ex);
			    return false;
		    }
		    finally
		    {
			    isSyncing = false;
		    }
	    }

	    /// <summary>
	    /// Same guard, delta-URL and merge pattern as the category sync. Each sponsor's sessions,
	    /// categories and documents are synced with it, Status decides between update and delete,
	    /// and logos are downloaded unless skipFiles is set.
	    /// </summary>
	    public async Task<bool> SyncSponsorsWithServerAsync(DataServiceLogger logger = null, long? lastSync = null, bool skipFiles = false)
        {
            if (!connectivityManager.IsConnected)
            {
                return false;
            }

            lock (syncLocker)
            {
                if (isSyncing)
                {
                    return false;
                }
                isSyncing = true;
            }

            try
            {
				List<Sponsor> serverSponsors;
	            using (ApiClient client = new ApiClient(connectivityManager))
	            {
		            var url = URL_SPONSOR;
		            if (lastSync != null)
		            {
			            url += string.Format("?lastChange={0}", (long)lastSync);
		            }
		            serverSponsors = await client.GetAsync<List<Sponsor>>(url, true, false);
	            }
	            
	            var localSponsors = await SponsorRepo.GetItemsAsync();
	            var counter = 0;
	            // Progress is reported against the full server count. The counter rises only for
	            // active sponsors that are updated or inserted.
	            var totalCount = serverSponsors.Count;

	            if (logger != null)
	            {
		            logger.LogProgress(ModuleType.Sponsor, counter, totalCount);
	            }
				
				foreach (var item in localSponsors)
	            {
		            Sponsor found = serverSponsors.Where(x => x.SponsorID == item.SponsorID).FirstOrDefault();
		            if (found != null)
		            {
			            // An active sponsor overwrites the local copy field by field, so
			            // local-only fields such as LogoLastDownloadedUnix and LogoLocalPath
			            // survive the update.
			            if (found.Status == RecordStatus.Active)
			            {
				            item.IsDirty = false;
				            item.Title = found.Title;
				            item.Email = found.Email;
				            item.Logo = found.Logo;
				            item.LogoPath = found.LogoPath;
				            item.LogoChangedUnix = found.LogoChangedUnix;
				            item.Booth = found.Booth;
				            item.Description = found.Description;
				            item.Mobile = found.Mobile;
				            item.LinkedIn = found.LinkedIn;
				            item.LinkedInUri = found.LinkedInUri;
				            item.Twitter = found.Twitter;
				            item.TwitterUri = found.TwitterUri;
				            item.Xing = found.Xing;
				            item.Facebook = found.Facebook;
				            item.FacebookUri = found.FacebookUri;
				            item.GooglePlus = found.GooglePlus;
				            item.Website = found.Website;
				            item.DelegateID = found.DelegateID;
				            item.IsMediaPartner = found.IsMediaPartner;
				            serverSponsors.Remove(found);
				            // Link tables are synced before the sponsor row is saved, using the
				            // lists that came with the server record.
				            await SponsorSessionRepo.SyncAsync(item.SponsorID, found.Sessions);
				            await SponsorSponsorCategoryRepo.SyncAsync(item.SponsorID, found.SponsorCategories);
				            await SponsorDocumentRepo.SyncAsync(item.SponsorID, found.SponsorDocuments);
				            await SponsorRepo.SaveAsync(item);

				            if (!skipFiles)
				            {
					            // Runs after SaveAsync, using the merged local item, so its
					            // download state can be compared with the new LogoChangedUnix.
					            await DownloadSponsorLogoAsync(item);
				            }

				            if (logger != null)
				            {
					            logger.LogProgress(ModuleType.Sponsor, ++counter, totalCount);
				            }
			            }
			            else
			            {
				            //deleted; taken off the list so the loop below does not store it again
				            serverSponsors.Remove(found);
				            // A sponsor the server marks as not active has its link rows,
				            // documents and then its own row removed locally.
				            await SponsorSessionRepo.DeleteBySponsorIdAsync(item.SponsorID);
				            await SponsorSponsorCategoryRepo.DeleteBySponsorIdAsync(item.SponsorID);
				            await SponsorDocumentRepo.DeleteBySponsorIdAsync(item.SponsorID);
				            await SponsorRepo.DeleteAsync(item.ID);
			            }
		            }
					else
					{
						// Local sponsors missing from the server list are kept on both full and
						// delta syncs, and only their logo is refreshed.
						if (!skipFiles)
						{
							await DownloadSponsorLogoAsync(item);
						}
					}
	            }

	            foreach (var found in serverSponsors)
	            {
		            // Only RecordStatus.Deleted is skipped here. Any other status is inserted,
		            // unlike the update loop, which requires Active.
		            if (found.Status != RecordStatus.Deleted)
		            {
			            found.IsDirty = false;
			            await SponsorSessionRepo.SyncAsync(found.SponsorID, found.Sessions);
			            await SponsorSponsorCategoryRepo.SyncAsync(found.SponsorID, found.SponsorCategories);
			            await SponsorDocumentRepo.SyncAsync(found.SponsorID, found.SponsorDocuments);
			            await SponsorRepo.SaveAsync(found);

			            if (!skipFiles)
			            {
				            await DownloadSponsorLogoAsync(found);
			            }

			            if (logger != null)
			            {
				            logger.LogProgress(ModuleType.Sponsor, ++counter, totalCount);
			            }
		            }
	            }

	            return true;
            }
            catch (Exception ex)
            {
				LogService.Error(this, ex);
	            return false;
            }
            finally
            {
                isSyncing = false;
            }
        }
	    
	    /// <summary>
	    /// Downloads a logo only when the server gives a change time newer than the last successful
	    /// download. Example: LogoChangedUnix 1700 with LogoLastDownloadedUnix 1600, or null,
	    /// downloads; equal values skip.
	    /// </summary>
	    private async Task DownloadSponsorLogoAsync(Sponsor sponsor)
	    {
            if (!string.IsNullOrWhiteSpace(sponsor.LogoPath))
            {
                if ((sponsor.LogoChangedUnix != null) && 
                    ((sponsor.LogoLastDownloadedUnix == null) || (sponsor.LogoChangedUnix.Value > sponsor.LogoLastDownloadedUnix.Value)))
                {
                    sponsor.LogoLocalPath = await FileService.DownloadPictureAsync("https://api.congress-hub.example/" + sponsor.LogoPath, GetSponsorFilename(sponsor));
                    // A null result means the download failed. The timestamp is not advanced and
                    // nothing is saved, so the next sync tries again.
                    if (sponsor.LogoLocalPath == null)
                    {
                        return;
                    }
                    sponsor.LogoLastDownloadedUnix = sponsor.LogoChangedUnix.Value;
                    await SponsorRepo.SaveAsync(sponsor);
                }
            }
            else if (string.IsNullOrWhiteSpace(sponsor.LogoPath))
            {
                sponsor.LogoLocalPath = null;
                await SponsorRepo.SaveAsync(sponsor);
            }
		}
        
	    /// <summary>
	    /// Builds a local file name from the row ID, the SponsorID, five random GUID characters and
	    /// the logo's extension. Example: ID 3, SponsorID 42 and Logo "acme.png" give something
	    /// like "sponsor_3_42_a1b2c.png".
	    /// </summary>
	    private string GetSponsorFilename(Sponsor sponsor)
	    {
		    var ext = ".jpg";
		    try
		    {
			    // If the logo name has no extension, Path.GetExtension returns an empty string, so
			    // the name ends without one. If it throws, ext keeps ".jpg".
			    ext = !string.IsNullOrWhiteSpace(sponsor.Logo) ? Path.GetExtension(sponsor.Logo) : ".jpg";
		    }
		    catch
		    {
		    }

		    return string.Format("sponsor_{0}_{1}_{2}{3}", 
			    sponsor.ID, 
			    sponsor.SponsorID, 
			    Guid.NewGuid().ToString().Substring(0,5),
			    ext);
	    }  
    }
}
