/*
 * Data access for Question rows through the inherited EntityRepository operations.
 */
namespace Conference.Shared.Repositories
{
	using Model;
	using Infrastructure;

	public class QuestionRepository : EntityRepository<Question>
	{	
	}
}
