/*
 * Repository for Feedback that uses only the inherited base operations.
 */
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;

namespace Conference.Shared.Repositories
{
    public class FeedbackRepository : EntityRepository<Feedback>
    {
    }
}
