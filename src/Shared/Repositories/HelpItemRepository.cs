/*
 * Repository for help items. It seeds three fixed entries into an empty table and finds an item by
 * its help ID or its title. Each lookup returns the first matching row, or null when none matches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using SQLite.Net;

namespace Conference.Shared.Repositories
{
    public class HelpItemRepository : EntityRepository<HelpItem>
    {
        public async Task Seed()
        {
            // Is populated already
            var items = await Database.Connection.Table<HelpItem>().ToListAsync();
            // Any existing row skips seeding entirely, so a partly filled table is left as it is.
            if (items.Count != 0)
                return;

            // Inserts run one at a time in ID order; a failure leaves the earlier rows in place.
            await InsertAsync(new HelpItem { HelpItemID = 1, Title = "Agenda", ImageName = "Help_Agenda.png" });
            await InsertAsync(new HelpItem { HelpItemID = 2, Title = "MyLeads", ImageName = "Help_MyLeads.png" });
            await InsertAsync(new HelpItem { HelpItemID = 3, Title = "Profile", ImageName = "Help_Profile.png" });
            return;
        }

        public async Task<HelpItem> GetByHelpItemIDAsync(int helpItemID)
        {
            var result = await QueryAsync("SELECT * FROM HelpItem WHERE HelpItemID = ?", helpItemID);
            // Duplicate IDs are possible because nothing enforces uniqueness here; only the first
            // row is returned.
            return result.FirstOrDefault();
        }

        public async Task<HelpItem> GetByHelpItemTitleAsync(string title)
        {
            var result = await QueryAsync("SELECT * FROM HelpItem WHERE Title = ?", title);
            // Titles match exactly as SQLite compares text, for example "Agenda" finds item 1.
            return result.FirstOrDefault();
        }
    }
}
