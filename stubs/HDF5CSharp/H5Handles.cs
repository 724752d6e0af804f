// Stands in for the native HDF5 library's id table behind HDF5CSharp and HDF.PInvoke (not served
// on NuGet): the long ids the callers pass around map to PureHDF objects. A file created for
// writing is an in-memory PureHDF H5File written whole into its open stream on flush/close; a file
// opened for reading is PureHDF's lazy NativeFile.
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using PureHDF;
using PureHDF.VOL.Native;

namespace HDF5CSharp;

internal static class H5Handles
{
    private static long _lastId;
    private static readonly ConcurrentDictionary<long, object> _table = new();

    public static long Add(object item)
    {
        var id = Interlocked.Increment(ref _lastId);
        _table[id] = item;
        return id;
    }

    public static T? Get<T>(long id) where T : class => _table.TryGetValue(id, out var item) ? item as T : null;

    public static bool Remove(long id) => _table.TryRemove(id, out _);

    /// <summary>Drops the group and dataset ids that belong to a closed file.</summary>
    public static void RemoveOwnedBy(FileHandle file)
    {
        foreach (var pair in _table.Where(x => x.Value is IFileOwned owned && owned.File == file).ToList())
            _table.TryRemove(pair.Key, out _);
    }
}

internal interface IFileOwned
{
    FileHandle File { get; }
}

internal sealed class FileHandle
{
    /// <summary>Serialises every use of this file (PureHDF groups and readers are not thread-safe).</summary>
    public readonly object Sync = new();

    public FileHandle(FileStream stream, H5File root)
    {
        Stream = stream;
        Root = root;
    }

    public FileHandle(NativeFile reader) => Reader = reader;

    /// <summary>Write mode: the file as built so far, and the stream it is written into.</summary>
    public H5File? Root { get; }
    public FileStream? Stream { get; }

    /// <summary>Read mode.</summary>
    public NativeFile? Reader { get; }

    public void WriteOut()
    {
        Stream!.SetLength(0);
        Stream.Position = 0;
        Root!.Write(Stream);
        Stream.Flush();
    }
}

internal sealed class GroupHandle : IFileOwned
{
    public GroupHandle(FileHandle file, H5Group group)
    {
        File = file;
        Group = group;
    }

    public FileHandle File { get; }
    public H5Group Group { get; }
}

internal sealed class DatasetHandle : IFileOwned
{
    public DatasetHandle(FileHandle file, IH5Dataset dataset)
    {
        File = file;
        Dataset = dataset;
    }

    public FileHandle File { get; }
    public IH5Dataset Dataset { get; }
}

internal sealed record SpaceHandle(ulong[] Dims, ulong[] MaxDims);

/// <summary>An element type as H5T.equal compares it: class, size in bytes and sign.</summary>
internal sealed record TypeHandle(H5DataTypeClass Class, ulong Size, bool Signed)
{
    public static TypeHandle Of(IH5DataType type) =>
        new(type.Class, (ulong)type.Size, type.Class == H5DataTypeClass.FixedPoint && type.FixedPoint.IsSigned);
}
