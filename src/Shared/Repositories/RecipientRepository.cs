/*
 * Finds the recipients of a message through one of three id columns: MessageID, LocalMessageID or
 * OriginalMessageID. Each method returns every matching row, or an empty list when none match.
 */
namespace Conference.Shared.Repositories
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Model;
	using Infrastructure;

	public class RecipientRepository : EntityRepository<Recipient>
	{
		public async Task<List<Recipient>> GetByMessageIdAsync (int messageID)
		{
			return await QueryAsync ("SELECT * FROM Recipient WHERE MessageID = ?", messageID);
		}

		public async Task<List<Recipient>> GetByLocalMessageIdAsync (int localMessageID)
		{
			return await QueryAsync ("SELECT * FROM Recipient WHERE LocalMessageID = ?", localMessageID);
		}

		public async Task<List<Recipient>> GetByOriginalMessageIdAsync (int originalMessageID)
		{
			return await QueryAsync ("SELECT * FROM Recipient WHERE OriginalMessageID = ?", originalMessageID);
		}
	}
}
