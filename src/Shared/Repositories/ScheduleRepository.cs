/*
 * Schedule access that hides soft-deleted rows by default. The parameterless GetItemsAsync
 * override filters out IsDeleted rows, so every caller using it, including UpdateToTimeZoneAsync,
 * sees only live schedules; the includeDeleted overload reaches the unfiltered base list.
 */
namespace Conference.Shared.Repositories
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Model;
	using Infrastructure;

	public class ScheduleRepository : EntityRepository<Schedule>
	{
		public override async Task<List<Schedule>> GetItemsAsync ()
		{
			var result = await base.GetItemsAsync ();
			return result.Where (x => !x.IsDeleted).ToList ();
		}

		public async Task<List<Schedule>> GetItemsAsync (bool includeDeleted)
		{
			if (includeDeleted)
			{
				return await base.GetItemsAsync ();
			}

			return await GetItemsAsync ();
		}

		public async Task<Schedule> GetByScheduleIdAsync (int scheduleID)
		{
			var list = await QueryAsync ("SELECT * FROM Schedule WHERE ScheduleID = ?", scheduleID);
			return list.FirstOrDefault ();
		}

		/// <summary>
		/// Only live schedules with both start and end times set get the new time zone; the rest
		/// are left unchanged.
		/// </summary>
		public async Task UpdateToTimeZoneAsync(string timezoneIANA)
		{
			var items = await GetItemsAsync();
			foreach (var item in items)
			{
				if (item.DateFromUnix != null && item.DateToUnix != null)
				{
					item.TimeZoneIANA = timezoneIANA;
					await UpdateAsync(item);
				}
			}
		}
	}
}
