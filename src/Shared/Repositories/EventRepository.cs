/*
 * Reads and writes the Event row, treating the first stored Event as the current one.
 * GetEventAsync logs an error with the caller's stack trace when no event exists, unless the
 * caller says a missing event is expected.
 */
namespace Conference.Shared.Repositories
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Model;
	using Services;
	using Infrastructure;

	public class EventRepository : EntityRepository<Event>
	{
		public async Task<Event> GetEventAsync (bool allowNull = false)
		{
			// Captured before the query, and only when a missing event should be logged; failing
			// to obtain it leaves it null.
			string stackTrace = null;
			if (!allowNull) {
				try {
					stackTrace = System.Environment.StackTrace;
				} catch {
				}
			}

			var result = (await GetItemsAsync ()).FirstOrDefault ();

			if (result == null && !allowNull) {
				LogService.Error (this, "Event get from database: result is null", stackTrace);
			}
			return result;
		}

		public override async Task<int> DeleteAsync (int id)
		{
			return await base.DeleteAsync (id);
		}

		public override Task<int> InsertAsync (Event item)
		{
			return base.InsertAsync (item);
		}

		public override async Task<int> UpdateAsync (Event item)
		{
			// A null item is logged but still passed to the base update.
			if (item == null) {
				LogService.Error (this, "Event Repo update: item is null", null);
			}	

			try {
				return await base.UpdateAsync (item);
			} catch (Exception e) {
				throw e;
			}
		}
	}
}
