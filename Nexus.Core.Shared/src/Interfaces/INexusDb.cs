using Nexus.Core.Signals;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Nexus.Core.Shared.Interfaces
{
    /// <summary>
    /// Generic store for DbEntity types. Filter and the parameterless Get are synchronous and
    /// return whole lists in memory, while the rest return tasks. Filter takes an expression tree,
    /// so an implementation can translate the predicate instead of only invoking it. Insert, Update
    /// and Delete report their outcome as a bool.
    /// </summary>
    public interface INexusDb
    {
        /// <summary>
        /// Adds a new entry to the DB
        /// </summary>
        /// <param name="data">The data to add. Should be derived from the class <see cref="DbEntity"/></param>
        /// <returns></returns>
        Task<bool> Insert<T>(T data) where T : DbEntity;

        /// <summary>
        /// Updates a given entry in the DB. The record to update is located with the ID provided in the <paramref name="data"/>. And the data is updated with the
        /// new values extracted from the pogo.
        /// </summary>
        /// <param name="data">The new values. Should be derived from the class <see cref="DbEntity"/></param>
        /// <returns></returns>
        Task<bool> Update<T>(T data) where T : DbEntity;

        /// <summary>
        /// Returns an specific entry from the DB. An specific GUID should be provided to find it on the DB.
        /// </summary>
        /// <param name="id">The entry identification</param>
        /// <returns></returns>
        Task<T> Get<T>(Guid id) where T : DbEntity;

        /// <summary>
        /// Returns a list of entries of the DB filtered by the <paramref name="predicate"/> logic.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate"></param>
        /// <returns></returns>
        List<T> Filter<T>(Expression<Func<T, bool>> predicate) where T : DbEntity;

        /// <summary>
        /// Returns all the entries of the type <see cref="T"/>. As most of the ODBs this library should not be use
        /// with large amounts of data.
        /// READ <seealso cref="https://www.litedb.org/"/> as to know limitations.
        /// </summary>
        /// <returns></returns>
        List<T> Get<T>() where T : DbEntity;

        /// <summary>
        /// Deletes from the DB all the content related to the ID specified.
        /// </summary>
        /// <param name="id">Identifiation</param>
        /// <returns>True in case of delete</returns>
        Task<bool> Delete<T>(Guid id) where T : DbEntity;
    }
}
