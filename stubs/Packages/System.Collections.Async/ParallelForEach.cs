// Stand-in for the System.Collections.Async package (not served here): ParallelForEachAsync runs
// the body for every item at once and completes when all have finished.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace System.Collections.Async
{
    public static class ParallelForEachExtensions
    {
        public static Task ParallelForEachAsync<T>(this IEnumerable<T> collection, Func<T, Task> asyncItemAction)
        {
            return Task.WhenAll(collection.Select(asyncItemAction));
        }
    }
}
