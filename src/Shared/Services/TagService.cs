using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Conference.Client;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
    public class TagService
    {
        public const string TAG = "coTagService";

        public const string URL_TAG = "https://api.events-backend.example//api/conference/tag";

        private IConnectivity connectivityManager;

        public TagRepository TagRepo { get; set; }
        public TagService(IConnectivity connectivityManager) : this(connectivityManager, new TagRepository()) { }
        public TagService(IConnectivity connectivityManager, TagRepository tagRepo)
        {
            this.connectivityManager = connectivityManager;
            this.TagRepo = tagRepo;
        }

        private static object syncLocker = new object();
        private static bool isSyncing = false;
        public async Task<bool> SyncTagsWithServerAsync(long? lastSync = null)
        {
            if (!this.connectivityManager.IsConnected) { return false; }
            lock (syncLocker)
            {
                if (isSyncing) { return false; }
                isSyncing = true;
            }

            try
            {
                List<Tag> serverTags;
                var url = URL_TAG;
                if (lastSync.HasValue)
                {
                    url += string.Format("?lastChange={0}", lastSync.Value);
                }
                using (var client = new ApiClient(this.connectivityManager))
                {
                    serverTags = await client.GetAsync<List<Tag>>(url, true, false);
                }
                var deviceEntities = await TagRepo.GetItemsAsync();
                foreach (var deviceEntity in deviceEntities)
                {
                    var serverEntity = serverTags.Where(x => x.TagID == deviceEntity.TagID).FirstOrDefault();
                    if (serverEntity != null)
                    {
                        deviceEntity.Title = serverEntity.Title;
                        serverTags.Remove(serverEntity);
                        await TagRepo.SaveAsync(deviceEntity);
                    }
                    else
                    {
                        if (!lastSync.HasValue)
                        {
                            await TagRepo.DeleteAsync(deviceEntity.ID);
                        }
                    }
                }
                //Store tags that do not exist on the device
                foreach (var tag in serverTags)
                {
                    await TagRepo.SaveAsync(tag);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                // fails but just consume for now
                return false;
            }
            finally
            {
                isSyncing = false;
            }
        }
    }
}
