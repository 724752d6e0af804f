/*
 * Opens a LiteDB store, one per OS user and optional project, and offers generic CRUD for DbEntity
 * types. The constructor derives a file path and a password from a fixed key plus the project id.
 * It keeps the path in _dbString. Insert and Update stamp audit fields from the injected identity
 * before writing. Each CRUD method opens its own repository on _dbString and disposes it when the
 * call ends, so calls share no open handle. Insert and Update report failure as false; the read
 * and delete methods rethrow as NexusDbException.
 */
using LiteDB;
using LiteDB.Async;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Nexus.Core.Db
{
    
    public class NexusDb : INexusDb
    {
        private readonly LiteDatabaseAsync _db;
        private readonly string _dbString;
        private readonly IUserIdentity _identity;

        /// <summary>
        /// Database repository
        /// </summary>
        /// <param name="projectId"></param>
        public NexusDb(IUserIdentity identity, Guid? projectId = null)
        {
            _identity = identity;
            // Format "N" gives 32 hex digits with no hyphens; with no project the suffix is empty,
            // so all projectless instances map to the same file.
            var titleDb = "YOUR_DB_KEY" + (projectId == null ? "" : projectId.Value.ToString("N").ToUpper());
            using (MD5 md5 = MD5.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(titleDb);
                byte[] hash = md5.ComputeHash(data);
                var sb = new StringBuilder();
                // "x2" writes each byte as two lowercase hex digits, so the 16-byte MD5 becomes a
                // 32-character password.
                foreach (byte b in hash) { sb.Append(b.ToString("x2")); }
                var encodedHash = sb.ToString();

                var userName = Environment.UserName;
                // The OS user name is hashed into the file name, so each login gets its own
                // database.
                var dbName = GetDbName(userName, titleDb);
                dbName = Path.Combine(AppSettings.Instance.AppDataPath, dbName);
                _dbString = dbName;
                // Shared connection mode lets several instances open the same file; the name is
                // upper-cased before ".db" is appended.
                _db = new LiteDatabaseAsync($"Filename={dbName.ToUpper()}.db;Connection=shared;Password={encodedHash}");
            }
        }



        public async Task<bool> Insert<T>(T data) where T : DbEntity
        {
            try
            {
                // Opened on the bare path only, without the password or extension used for _db.
                using (var db = new LiteRepositoryAsync(_dbString))
                {
                    // DateTime.Now is local time, so stored timestamps depend on the machine's
                    // time zone.
                    data.CreatedOn = DateTime.Now;
                    data.CreatedBy = _identity.UserId;
                    await db.InsertAsync<T>(data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        public async Task<bool> Update<T>(T data) where T : DbEntity
        {
            try
            {
                using (var db = new LiteRepositoryAsync(_dbString))
                {
                    data.ModifiedOn = DateTime.Now;
                    data.ModifiedBy = _identity.UserId;
                    // Upsert also inserts when no document has this Id, but only the Modified
                    // fields are stamped then.
                    await db.UpsertAsync<T>(data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Verbose(@"Exception: NexusDb -> Update -> ", ex);
                return false;
            }
        }


        /// <summary>
        /// Get single object based on id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        public async Task<T> Get<T>(Guid id) where T : DbEntity
        {
            try
            {
                using (var db = new LiteRepositoryAsync(_dbString))
                {
                    // Returns the type's default (null for classes) when no document matches.
                    return await db.Query<T>().Where(x=>x.Id == id).FirstOrDefaultAsync();
                }
            }
            catch(Exception ex)
            {
                Log.Error("Database get",ex);
                throw new NexusDbException(ex.Message);
            }
        }

        /// <summary>
        /// Runs synchronously; the predicate is handed to LiteDB's query, and an empty match gives
        /// an empty list.
        /// </summary>
        public List<T> Filter<T>(Expression<Func<T, bool>> predicate) where T: DbEntity
        {
            try
            {
                using (var db = new LiteRepository(_dbString))
                {
                    return db.Query<T>().Where(predicate).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new NexusDbException(ex.Message);
            }
        }

        public async Task<bool> Delete<T>(Guid id) where T : DbEntity
        {
            try
            {
                using (var db = new LiteRepositoryAsync(_dbString))
                {
                    // LiteDB returns false when no document had this id, so a missing record is
                    // not an error.
                    return await db.DeleteAsync<T>(id);
                }
            }
            catch (Exception ex)
            {
                throw new NexusDbException(ex.Message);
            }
        }


        /// <summary>
        /// Get all objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public List<T> Get<T>() where T: DbEntity
        {
            try
            {
                using (var db = new LiteRepository(_dbString))
                {
                    return db.Query<T>().ToList();
                }
            }
            catch (Exception ex)
            {
                throw new NexusDbException(ex.Message);
            }
        }

        /// <summary>
        /// MD5 of user name plus title, rendered in Base58 to give a file-safe name.
        /// </summary>
        private string GetDbName(string userName, string titleDb)
        {
            var result = userName + titleDb;
            using (MD5 md5 = MD5.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(result);
                byte[] hash = md5.ComputeHash(data);
                return ToBase58(hash);
            }
        }

        private string ToBase58(byte[] data)
        {
            // BigInteger reads bytes little-endian, so reversing makes the first hash byte most
            // significant; Abs keeps the value non-negative so the loop runs.
            System.Numerics.BigInteger num = System.Numerics.BigInteger.Abs(new System.Numerics.BigInteger(ReverseBytes(data)));
            var sb = new StringBuilder();
            while (num > 0)
            {
                // Each remainder 0..57 picks one character, prepended so the most significant
                // digit ends up first. Example: bytes {0x00,0x3A} give 58, which yields '1' then
                // '2', so "21".
                num = System.Numerics.BigInteger.DivRem(num, 58, out System.Numerics.BigInteger remainder);
                sb.Insert(0, "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz"[(int)remainder]);
            }
            // Each leading zero byte adds a '1', since the numeric value drops it; the example
            // above becomes "121".
            foreach (byte b in data)
            {
                if (b != 0)
                {
                    break;
                }
                sb.Insert(0, '1');
            }
            return sb.ToString();
        }
        private byte[] ReverseBytes(byte[] data)
        {
            byte[] rData = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                rData[i] = data[data.Length - 1 - i];
            }
            return rData;
        }

    }

}
