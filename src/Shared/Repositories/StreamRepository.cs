/*
 * Data access for Stream rows through the inherited EntityRepository operations.
 */
namespace Conference.Shared.Repositories
{
	using Model;
	using Services;
	using Infrastructure;

	public class StreamRepository : EntityRepository<Stream>
	{
	}
}
