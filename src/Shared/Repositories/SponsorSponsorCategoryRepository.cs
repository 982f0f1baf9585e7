/*
 * Keeps the link rows between a sponsor and its categories. SyncAsync replaces a sponsor's links
 * wholesale: DeleteBySponsorIdAsync removes each existing link by its ID, then one link is
 * inserted per given category.
 */
namespace Conference.Shared.Repositories
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Model;
	using Infrastructure;

	public class SponsorSponsorCategoryRepository : EntityRepository<SponsorSponsorCategory>
	{
		/// <summary>
		/// Returns only the linked SponsorCategoryID values, not the link rows.
		/// </summary>
		public async Task<List<int>> GetBySponsorIdAsync (int sponsorID)
		{
			var list = await QueryAsync ("SELECT * FROM SponsorSponsorCategory WHERE SponsorID = ?", sponsorID);
			return list.Select (x => x.SponsorCategoryID).ToList ();
		}

		public async Task<List<SponsorSponsorCategory>> GetCategoriesBySponsorIdAsync (int sponsorID)
		{
			return await QueryAsync ("SELECT * FROM SponsorSponsorCategory WHERE SponsorID = ?", sponsorID);
		}

		public async Task DeleteBySponsorIdAsync (int sponsorID)
		{
			var list = await GetCategoriesBySponsorIdAsync (sponsorID);
			foreach (var item in list) {
				await DeleteAsync (item.ID);
			}
		}

		/// <summary>
		/// Deleting first means categories missing from list lose their link; a null or empty list
		/// leaves the sponsor with no categories, and a category repeated in list gets repeated
		/// links.
		/// </summary>
		public async Task SyncAsync (int sponsorID, List<SponsorCategory> list)
		{
			await DeleteBySponsorIdAsync (sponsorID);

			if (list == null)
				return;

			foreach (var item in list) {
				await InsertAsync (new SponsorSponsorCategory () {
					SponsorID = sponsorID,
					SponsorCategoryID = item.SponsorCategoryID
				});
			}
		}
	}
}
