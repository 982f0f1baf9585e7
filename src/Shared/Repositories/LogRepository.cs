using Conference.Shared.Model;
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Repositories
{
    /// <summary>
    /// Stores Log rows with only the inherited behaviour.
    /// </summary>
    public class LogRepository : EntityRepository<Log>
    {
    }
}
