/*
 * Data access for PollItem rows through the inherited EntityRepository operations.
 */
namespace Conference.Shared.Repositories
{
	using Infrastructure;
	using Model;

	public class PollItemRepository : EntityRepository<PollItem>
	{
	}
}
