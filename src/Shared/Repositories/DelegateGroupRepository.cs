/*
 * Data access for DelegateGroup rows, relying entirely on the inherited EntityRepository
 * operations.
 */
namespace Conference.Shared.Repositories
{
	using Model;
	using Conference.Shared.Infrastructure;

	public class DelegateGroupRepository : EntityRepository<DelegateGroup>
	{
	}
}
