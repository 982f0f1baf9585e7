/*
 * Repository for delegate-to-industry links, adding a lookup of every link for one delegate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using SQLite.Net;

namespace Conference.Shared.Repositories
{
    public class DelegateIndustryRepository : EntityRepository<DelegateIndustry>
    {
        public Task<List<DelegateIndustry>> GetByDelegateID(int delegateId)
        {
            // Parameterized query; a delegate without links returns an empty list.
            return base.QueryAsync("SELECT * FROM DelegateIndustry WHERE DelegateID = ?", delegateId);
        }
    }
}
