// Stands in for LiteDB.Async's LiteRepositoryAsync (package not served): each call runs the
// matching LiteDB LiteRepository call off the caller's thread.
using System;
using System.Threading.Tasks;

namespace LiteDB.Async
{
    public class LiteRepositoryAsync : IDisposable
    {
        private readonly LiteRepository _repository;

        public LiteRepositoryAsync(string connectionString)
        {
            _repository = new LiteRepository(connectionString);
        }

        public Task<BsonValue> InsertAsync<T>(T entity)
        {
            // In this stub, calls run as thread-pool tasks that may overlap; LiteDB.Async queues
            // them to one background thread.
            return Task.Run(() => _repository.Insert(entity));
        }

        public Task<bool> UpsertAsync<T>(T entity)
        {
            return Task.Run(() => _repository.Upsert(entity));
        }

        public Task<bool> DeleteAsync<T>(BsonValue id)
        {
            return Task.Run(() => _repository.Delete<T>(id));
        }

        public LiteQueryableAsync<T> Query<T>()
        {
            return new LiteQueryableAsync<T>(_repository.Query<T>());
        }

        public void Dispose()
        {
            _repository.Dispose();
        }
    }
}
