/*
 * Reads presentations by id and rewrites the time zone on every stored presentation.
 */
namespace Conference.Shared.Repositories
{
	using System.Linq;
	using System.Threading.Tasks;
	using Model;
	using Services;
	using Infrastructure;

	public class PresentationRepository : EntityRepository<Presentation>
	{
		public async Task<Presentation> GetByPresentationIdAsync (int presentationID)
		{
			var list = await QueryAsync ("SELECT * FROM Presentation WHERE PresentationID = ?", presentationID);
			return list.FirstOrDefault ();
		}

		/// <summary>
		/// Updates rows one at a time; an exception stops the loop with earlier presentations
		/// already updated.
		/// </summary>
		public async Task UpdateToTimeZoneAsync(string timezoneIANA)
		{
			var items = await GetItemsAsync();
			foreach (var item in items)
			{				
				item.TimeZoneIANA = timezoneIANA;
				await UpdateAsync(item);				
			}
		}
	}
}
