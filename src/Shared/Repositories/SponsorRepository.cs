/*
 * Reads sponsors either by SponsorID or by the media-partner flag.
 */
namespace Conference.Shared.Repositories
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Model;
	using Services;
	using Infrastructure;

	public class SponsorRepository : EntityRepository<Sponsor>
	{
		public async Task<Sponsor> GetBySponsorIdAsync (int sponsorID)
		{
			var list = await QueryAsync ("SELECT * FROM Sponsor WHERE SponsorID = ?", sponsorID);
			return list.FirstOrDefault ();
		}
		/// <summary>
		/// isMedia true returns media partners; the default false returns ordinary sponsors.
		/// </summary>
		public async Task<List<Sponsor>> GetSponsors(bool isMedia = false)
		{
			var list = await QueryAsync("SELECT * FROM Sponsor WHERE IsMediaPartner = ?", isMedia);
			return list.ToList();
		}
	}
}
