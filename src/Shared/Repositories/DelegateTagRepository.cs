/*
 * Repository for delegate-to-tag links, adding a lookup of every link for one delegate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using SQLite.Net;

namespace Conference.Shared.Repositories
{
    public class DelegateTagRepository : EntityRepository<DelegateTag>
    {
        public Task<List<DelegateTag>> GetByDelegateID(int delegateId)
        {
            // The ID is bound as a parameter; no matches give an empty list.
            return base.QueryAsync("SELECT * FROM DelegateTag WHERE DelegateID = ?", delegateId);
        }
    }
}
