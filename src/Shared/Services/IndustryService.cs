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
    public class IndustryService
    {
        public const string TAG = "coIndustryService";

        public const string URL_INDUSTRY = "https://api.events-backend.example//api/conference/industry";

        private IConnectivity connectivityManager;

        public IndustryRepository IndustryRepo { get; set; }
        public IndustryService(IConnectivity connectivityManager) :
            this(connectivityManager, new IndustryRepository()) { }
        public IndustryService(IConnectivity connectivityManager, IndustryRepository industryRepo)
        {
            this.connectivityManager = connectivityManager;
            this.IndustryRepo = industryRepo;
        }

        private static object syncLocker = new object();
        private static bool isSyncing = false;
        public async Task<bool> SyncIndustriesWithServerAsync(long? lastSync = null)
        {
            if (!this.connectivityManager.IsConnected) { return false; }
            lock (syncLocker)
            {
                if (isSyncing) { return false; }
                isSyncing = true;
            }

            try
            {
                List<Industry> serverIndustries;
                var url = URL_INDUSTRY;
                if (lastSync.HasValue)
                {
                    url += string.Format("?lastChange={0}", lastSync.Value);
                }
                using (var client = new ApiClient(this.connectivityManager))
                {
                    serverIndustries = await client.GetAsync<List<Industry>>(url, true, false);
                }

                var deviceEntities = await IndustryRepo.GetItemsAsync();
                foreach (var deviceEntity in deviceEntities)
                {
                    var serverEntity = serverIndustries.Where(x => x.IndustryID == deviceEntity.IndustryID).FirstOrDefault();
                    if (serverEntity != null)
                    {
                        deviceEntity.Title = serverEntity.Title;
                        serverIndustries.Remove(serverEntity);
                        await IndustryRepo.SaveAsync(deviceEntity);
                    }
                    else
                    {
                        if (!lastSync.HasValue)
                        {
                            await IndustryRepo.DeleteAsync(deviceEntity.ID);
                        }
                    }
                }
                //Store industries that do not exist on the device
                foreach (var industry in serverIndustries)
                {
                    await IndustryRepo.SaveAsync(industry);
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
