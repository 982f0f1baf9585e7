/*
 * Data access for Auth rows, using only the operations inherited from EntityRepository.
 */
using Conference.Shared.Model;
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Repositories
{
	public class AuthRepository : EntityRepository<Auth>
	{
	}
}
