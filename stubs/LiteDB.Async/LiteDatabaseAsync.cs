// Stands in for LiteDB.Async's LiteDatabaseAsync (package not served): opens the database
// through LiteDB's LiteDatabase.
using System;

namespace LiteDB.Async
{
    public class LiteDatabaseAsync : IDisposable
    {
        private readonly LiteDatabase _db;

        public LiteDatabaseAsync(string connectionString)
        {
            _db = new LiteDatabase(connectionString);
        }

        public void Dispose()
        {
            _db.Dispose();
        }
    }
}
