using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Conference.Shared.Infrastructure
{
    /// <summary>
    /// Base of every repository: the stored rows of one entity type, through Database.Connection.
    /// </summary>
    public class EntityRepository<T> where T : BaseEntity, new()
    {
        public AsyncTableQuery<T> Table => Database.Connection.Table<T>();

        public virtual Task<List<T>> GetItemsAsync()
        {
            return Table.ToListAsync();
        }

        /// <summary>
        /// The row with this local ID, or null.
        /// </summary>
        public Task<T> FindAsync(int id)
        {
            return Database.Connection.FindAsync<T>(id);
        }

        public Task<List<T>> QueryAsync(string query, params object[] args)
        {
            return Database.Connection.QueryAsync<T>(query, args);
        }

        public virtual Task<int> InsertAsync(T item)
        {
            return Database.Connection.InsertAsync(item);
        }

        public virtual Task<int> UpdateAsync(T item)
        {
            return Database.Connection.UpdateAsync(item);
        }

        /// <summary>
        /// Inserts a row that has no local ID yet, otherwise updates it.
        /// </summary>
        public virtual Task<int> SaveAsync(T item)
        {
            return item.ID == 0 ? InsertAsync(item) : UpdateAsync(item);
        }

        public virtual Task<int> DeleteAsync(int id)
        {
            return Database.Connection.DeleteAsync<T>(id);
        }

        public Task<int> ClearTableAsync()
        {
            return Database.Connection.DeleteAllAsync<T>();
        }
    }
}
