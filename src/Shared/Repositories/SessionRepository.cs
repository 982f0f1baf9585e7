/*
 * Reads the sessions belonging to one sponsor through the SponsorID column, an empty list when
 * none.
 */
namespace Conference.Shared.Repositories
{
	using System.Collections.Generic;
	using Model;
	using System.Threading.Tasks;
	using Infrastructure;

	public class SessionRepository : EntityRepository<Session>
	{
		public async Task<List<Session>> GetBySponsorIdAsync (int sponsorID)
		{
			return await QueryAsync ("SELECT * FROM Session WHERE SponsorID = ?", sponsorID);
		}
	}
}
