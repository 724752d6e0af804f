// Stands in for LiteDB.Async's query builder (package not served): wraps LiteDB's
// ILiteQueryable and runs it off the caller's thread.
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LiteDB.Async
{
    public class LiteQueryableAsync<T>
    {
        private readonly ILiteQueryable<T> _query;

        internal LiteQueryableAsync(ILiteQueryable<T> query)
        {
            _query = query;
        }

        public LiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new LiteQueryableAsync<T>(_query.Where(predicate));
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return Task.Run(() => _query.FirstOrDefault());
        }
    }
}
