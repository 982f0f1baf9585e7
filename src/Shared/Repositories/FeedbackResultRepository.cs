using Conference.Shared.Model;
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Repositories
{
    /// <summary>
    /// Stores FeedbackResult rows with only the inherited behaviour.
    /// </summary>
    public class FeedbackResultRepository : EntityRepository<FeedbackResult>
    {
    }
}
