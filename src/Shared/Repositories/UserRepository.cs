/*
 * Repository for the User table, adding a read of a single stored user.
 */
using System.Threading.Tasks;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;

namespace Conference.Shared.Repositories
{
    public class UserRepository : EntityRepository<User>
    {
        public Task<User> GetUserAsync()
        {
            // Returns the first row in table order, or null when the table is empty.
            return Table.FirstOrDefaultAsync();
        }
    }
}
