/*
 * Repository for Tag that uses only the inherited base operations.
 */
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;

namespace Conference.Shared.Repositories
{
    public class TagRepository : EntityRepository<Tag>
    {
    }
}
