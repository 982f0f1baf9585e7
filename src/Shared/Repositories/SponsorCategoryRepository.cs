/*
 * Data access for SponsorCategory rows through the inherited EntityRepository operations.
 */
namespace Conference.Shared.Repositories
{
	using Model;
	using Infrastructure;

	public class SponsorCategoryRepository : EntityRepository<SponsorCategory>
	{
	}
}
