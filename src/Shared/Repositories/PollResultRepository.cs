/*
 * Data access for PollResult rows through the inherited EntityRepository operations.
 */
namespace Conference.Shared.Repositories
{
	using Infrastructure;
	using Model;

	public class PollResultRepository : EntityRepository<PollResult>
	{
	}
}
