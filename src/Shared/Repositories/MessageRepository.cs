/*
 * Repository for locally stored messages grouped into conversations by OriginalMessageID. It lists
 * conversation IDs, reads one conversation in time order or only its newest message, finds a
 * message by MessageID, and inserts a message only when its MessageID is new. Lookups return null
 * or an empty list when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using SQLite.Net;

namespace Conference.Shared.Repositories
{
    public class MessageRepository : EntityRepository<Message>
    {
        public async Task<List<int>> GetConversationsAsync()
        {
            // The distinct IDs come back as Message objects with only OriginalMessageID filled,
            // which are then projected to ints.
            var result = await QueryAsync("SELECT DISTINCT OriginalMessageID FROM Message");

            return result.Select(x => x.OriginalMessageID).ToList();
        }

        public async Task<Message> GetLastMessageAsync(int originalMessageID)
        {
            // Sorting by DateUnix descending with LIMIT 1 yields the newest message; ties pick an
            // arbitrary one.
            var result = await QueryAsync("SELECT * FROM Message WHERE OriginalMessageID = ? ORDER BY DateUnix DESC LIMIT 1", originalMessageID);
            return result.FirstOrDefault();
        }

        public async Task<List<Message>> GetConversationAsync(int originalMessageID)
        {
            // Ascending by DateUnix, so the oldest message comes first.
            return await QueryAsync("SELECT * FROM Message WHERE OriginalMessageID = ? ORDER BY DateUnix", originalMessageID);
        }

        public async Task<Message> GetByMessageIdAsync(int messageID)
        {
            var result = await QueryAsync("SELECT * FROM Message WHERE MessageID = ?", messageID);
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Returns false and inserts nothing when a message with the same MessageID is already
        /// stored; otherwise it inserts and returns true. The check and the insert are two separate
        /// awaits.
        /// </summary>
        public async Task<bool> InsertUniqueAsync(Message message)
        {
            var existing = await GetByMessageIdAsync(message.MessageID);
            if (existing != null)
                return false;

            await InsertAsync(message);
            return true;
        }

        public async Task<List<Message>> GetByOriginalMessageIdAsync(int originalMessageID)
        {
            // Same filter as GetConversationAsync but with no ordering.
            return await QueryAsync("SELECT * FROM Message WHERE OriginalMessageID = ?", originalMessageID);
        }
    }
}
