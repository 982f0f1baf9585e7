/*
 * Stores Delegate rows and keeps a lowercase search string on each one current. Every write path
 * (insert, update, save) first rebuilds SearchIndex from the name, company and job title, then
 * hands off to the base repository, so the stored index matches the row's other fields. Lookup
 * methods run parameterised SQL and split delegates from speakers by the IsSpeaker flag.
 */
namespace Conference.Shared.Repositories
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Model;
	using Infrastructure;

	public class DelegateRepository : EntityRepository<Delegate>
	{
		public override async Task<int> InsertAsync(Delegate item)
		{
			SetSearchIndex(item);
			return await base.InsertAsync(item);
		}

		public override async Task<int> UpdateAsync(Delegate item)
		{
			SetSearchIndex(item);
			return await base.UpdateAsync(item);
		}

		public override async Task<int> SaveAsync(Delegate item)
		{
			SetSearchIndex(item);
			return await base.SaveAsync(item);
		}

		/// <summary>
		/// Joins the three fields with single spaces and lowercases with the current culture; a
		/// null field becomes an empty segment, e.g. "Ann Lee", null, "CTO" gives "ann lee  cto".
		/// </summary>
		private void SetSearchIndex(Delegate item)
		{
			item.SearchIndex = string.Join(" ", new string[] { item.FullName, item.CompanyName, item.JobTitle }).ToLower();
		}

		/// <summary>
		/// Returns null when no row has this DelegateID.
		/// </summary>
		public async Task<Delegate> GetByDelegateIdAsync(int delegateID)
		{
			var list = await QueryAsync("SELECT * FROM Delegate WHERE DelegateID = ?", delegateID);
			return list.FirstOrDefault();
		}

		public async Task<Delegate> GetByUserIdAsync(int userID)
		{
			var list = await QueryAsync("SELECT * FROM Delegate WHERE UserID = ?", userID);
			return list.FirstOrDefault();
		}

		/// <summary>
		/// Non-speakers only; GetSpeakersAsync is the complement with IsSpeaker = 1.
		/// </summary>
		public async Task<List<Delegate>> GetDelegatesAsync()
		{
			var list = await QueryAsync("SELECT * FROM Delegate WHERE IsSpeaker = 0");
			return list.ToList();
		}

		public async Task<List<Delegate>> GetSpeakersAsync()
		{
			var list = await QueryAsync("SELECT * FROM Delegate WHERE IsSpeaker = 1");
			return list.ToList();
		}
	}
}
