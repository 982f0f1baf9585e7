/*
 * Keeps the link rows between a sponsor and its sessions. SyncAsync replaces a sponsor's links
 * wholesale: DeleteBySponsorIdAsync removes each existing link by its ID, then one link is
 * inserted per given session.
 */
namespace Conference.Shared.Repositories
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Model;
	using Infrastructure;

	public class SponsorSessionRepository : EntityRepository<SponsorSession>
	{	
		/// <summary>
		/// Returns only the linked SessionID values, not the link rows.
		/// </summary>
		public async Task<List<int>> GetBySponsorIdAsync (int sponsorID)
		{
			var list = await QueryAsync ("SELECT * FROM SponsorSession WHERE SponsorID = ?", sponsorID);
			return list.Select (x => x.SessionID).ToList ();
		}

		public async Task<List<SponsorSession>> GetSessionsBySponsorIdAsync (int sponsorID)
		{
			return await QueryAsync ("SELECT * FROM SponsorSession WHERE SponsorID = ?", sponsorID);
		}

		public async Task DeleteBySponsorIdAsync (int sponsorID)
		{
			var list = await GetSessionsBySponsorIdAsync (sponsorID);
			foreach (var item in list) {
				await DeleteAsync (item.ID);
			}
		}

		/// <summary>
		/// Deleting first means links missing from list do not survive; a null or empty list leaves
		/// the sponsor with no sessions, and a session repeated in list gets repeated links.
		/// </summary>
		public async Task SyncAsync (int sponsorID, List<Session> list)
		{
			await DeleteBySponsorIdAsync (sponsorID);

			if (list == null)
				return;

			foreach (var item in list) {
				await InsertAsync (new SponsorSession () {
					SponsorID = sponsorID,
					SessionID = item.SessionID
				});
			}
		}
	}
}
