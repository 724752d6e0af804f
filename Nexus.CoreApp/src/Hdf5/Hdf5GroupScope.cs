using System;
using HDF5CSharp;

namespace Nexus.Core
{
    /// <summary>
    /// Opens (creating when absent) a group under a file or group id and closes it on Dispose.
    /// </summary>
    public sealed class Hdf5GroupScope : IDisposable
    {
        public Hdf5GroupScope(long parentId, string name)
        {
            Id = Hdf5.CreateOrOpenGroup(parentId, name);
        }

        public long Id { get; }

        public void Dispose()
        {
            Hdf5.CloseGroup(Id);
        }
    }
}
