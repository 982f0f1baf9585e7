/*
 * Data access for Poll rows through the inherited EntityRepository operations.
 */
namespace Conference.Shared.Repositories
{
	using Infrastructure;
	using Model;

	public class PollRepository : EntityRepository<Poll>
	{
	}
}
