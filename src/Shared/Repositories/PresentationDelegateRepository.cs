/*
 * Repository for presentation-to-delegate links. It reads the delegate IDs or link rows for a
 * presentation, deletes all links of a presentation row by row, and syncs by replacing them with a
 * new ID list. SyncAsync depends on the delete finishing before the inserts begin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;

namespace Conference.Shared.Repositories
{
    public class PresentationDelegateRepository : EntityRepository<PresentationDelegate>
    {
        public async Task<List<int>> GetByPresentationIdAsync(int presentationID)
        {
            var result = await QueryAsync("SELECT * FROM PresentationDelegate WHERE PresentationID = ?", presentationID);
            // Only DelegateID is kept, in the order SQLite returns the rows.
            return result.Select(x => x.DelegateID).ToList();
        }

        public async Task<List<PresentationDelegate>> GetDelegatesByPresentationIdAsync(int presentationID)
        {
            return await QueryAsync("SELECT * FROM PresentationDelegate WHERE PresentationID = ?", presentationID);
        }

        public async Task DeleteByPresentationIDAsync(int presentationID)
        {
            List<PresentationDelegate> presentationDelegates = await GetDelegatesByPresentationIdAsync(presentationID);
            foreach (PresentationDelegate presentationDelegate in presentationDelegates)
            {
                // Each row is removed by its own ID, one awaited call per link, so a failure
                // partway leaves some links.
                await DeleteAsync(presentationDelegate.ID);
            }
        }

        public async Task SyncAsync(int presentationID, List<int> list)
        {
            // Clearing first makes the sync a full replace: presentation 7 with list [3, 5] ends
            // with exactly the rows (7, 3) and (7, 5).
            await DeleteByPresentationIDAsync(presentationID);

            // A null list, like an empty one, leaves the presentation with no links.
            if (list == null)
                return;

            // Duplicate IDs in the list are inserted as separate rows.
            foreach (var item in list)
            {
                PresentationDelegate presentationDelegate = new PresentationDelegate();
                presentationDelegate.PresentationID = presentationID;
                presentationDelegate.DelegateID = item;
                await InsertAsync(presentationDelegate);
            }
        }
    }
}
