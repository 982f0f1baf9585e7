/*
 * Repository for documents attached to sponsors. It reads a sponsor's documents, deletes them row
 * by row, and syncs by replacing them with copies of a given list. The delete must finish before
 * the inserts so old and new rows do not mix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;

namespace Conference.Shared.Repositories
{
    public class SponsorDocumentRepository : EntityRepository<SponsorDocument>
    {
        public async Task<List<SponsorDocument>> GetBySponsorIdAsync(int sponsorID)
        {
            var result = await QueryAsync("SELECT * FROM SponsorDocument WHERE SponsorID = ?", sponsorID);
            // The extra ToList makes a new list of the rows already returned.
            return result.ToList();
        }

        public async Task<List<SponsorDocument>> GetDocumentsBySponsorIdAsync(int sponsorID)
        {
            return await QueryAsync("SELECT * FROM SponsorDocument WHERE SponsorID = ?", sponsorID);
        }

        public async Task DeleteBySponsorIdAsync(int sponsorID)
        {
            List<SponsorDocument> documents = await GetDocumentsBySponsorIdAsync(sponsorID);
            foreach (SponsorDocument document in documents)
            {
                await DeleteAsync(document.ID);
            }
        }

        public async Task SyncAsync(int sponsorID, List<SponsorDocument> list)
        {
            // A full replace: every stored document of the sponsor is removed before the new ones
            // go in.
            await DeleteBySponsorIdAsync(sponsorID);

            // A null list leaves the sponsor with no documents.
            if (list == null)
                return;

            foreach (var item in list)
            {
                // Only the sponsor ID, document ID, file path and file type are copied; any other
                // field of the item is not stored.
                SponsorDocument document = new SponsorDocument();
                document.SponsorID = sponsorID;
                document.SponsorDocumentID = item.SponsorDocumentID;
                document.FilePath = item.FilePath;
                document.FileType = item.FileType;

                await InsertAsync(document);
            }
        }
    }
}
