// Stands in for HDF5CSharp's Hdf5 class (HDF5CSharp package, not served on NuGet): only the members
// Nexus.CoreApp and CyraVan.VeloxParser call, handing the HDF5 work on to PureHDF.
// Files are either created for writing (groups, attributes and datasets collect in memory and the
// whole file is written on Flush and CloseFile) or opened read-only (read lazily through PureHDF).
using System;
using System.IO;
using System.Linq;
using HDF.PInvoke;
using HDF5CSharp.DataTypes;
using PureHDF;
using PureHDF.Selections;

namespace HDF5CSharp;

public static class Hdf5
{
    #region files

    /// <summary>Creates (truncates) the file; -1 when it cannot be created, as HDF5 answers.</summary>
    public static long CreateFile(string filename)
    {
        FileStream stream;
        try
        {
            // The stream stays open until CloseFile, like an HDF5 file id.
            stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }
        catch (Exception)
        {
            return -1;
        }

        var file = new FileHandle(stream, new H5File());
        file.WriteOut();
        return H5Handles.Add(file);
    }

    /// <summary>Opens an existing file read-only; -1 when it is missing or no HDF5 file.</summary>
    public static long OpenFile(string filename, bool readOnly)
    {
        if (!readOnly)
            throw new NotSupportedException("PureHDF writes whole files: an existing file can only be opened read-only.");

        try
        {
            return H5Handles.Add(new FileHandle(H5File.OpenRead(filename)));
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>Writes what was built so far into a file created for writing.</summary>
    public static int Flush(long fileId, H5F.scope_t scope)
    {
        var file = H5Handles.Get<FileHandle>(fileId);
        if (file == null)
            return -1;

        lock (file.Sync)
        {
            if (file.Root != null)
                file.WriteOut();
        }

        return 0;
    }

    /// <summary>Writes out a file created for writing, then frees the file and its group/dataset ids.</summary>
    public static int CloseFile(long fileId)
    {
        var file = H5Handles.Get<FileHandle>(fileId);
        if (file == null)
            return -1;

        lock (file.Sync)
        {
            try
            {
                if (file.Root != null)
                    file.WriteOut();
            }
            finally
            {
                file.Stream?.Dispose();
                file.Reader?.Dispose();
                H5Handles.RemoveOwnedBy(file);
                H5Handles.Remove(fileId);
            }
        }

        return 0;
    }

    #endregion

    #region writing

    /// <summary>
    /// Opens the group, creating it (and any missing parent) when absent. A name starting with "/"
    /// is taken from the file's root, any other from the group or file <paramref name="groupId"/>.
    /// </summary>
    public static long CreateOrOpenGroup(long groupId, string groupName)
    {
        var (file, group) = WriteTarget(groupId);
        lock (file.Sync)
        {
            if (groupName.StartsWith('/'))
                group = file.Root!;

            foreach (var part in groupName.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (group.TryGetValue(part, out var child))
                {
                    group = child as H5Group ?? throw new InvalidOperationException($"\"{part}\" in \"{groupName}\" is a dataset, not a group");
                }
                else
                {
                    var created = new H5Group();
                    group[part] = created;
                    group = created;
                }
            }

            return H5Handles.Add(new GroupHandle(file, group));
        }
    }

    public static int CloseGroup(long groupId) => H5Handles.Remove(groupId) ? 0 : -1;

    /// <summary>
    /// Sets an attribute on a group (or the root when given the file id). A DateTime is stored as
    /// its ticks (long), a null value as an empty string.
    /// </summary>
    public static int WriteAttribute<T>(long groupId, string name, T value)
    {
        object stored = value switch
        {
            null => string.Empty,
            DateTime dateTime => dateTime.Ticks,
            _ => value
        };

        var (file, group) = WriteTarget(groupId);
        lock (file.Sync)
        {
            group.Attributes ??= new();
            group.Attributes[name] = stored;
        }

        return 0;
    }

    /// <summary>Adds a one-dimensional dataset to a group (or the root when given the file id).</summary>
    public static int WriteDataset<T>(long groupId, string name, T[] dset)
    {
        var (file, group) = WriteTarget(groupId);
        lock (file.Sync)
        {
            group[name] = dset;
        }

        return 0;
    }

    private static (FileHandle File, H5Group Group) WriteTarget(long id)
    {
        if (H5Handles.Get<GroupHandle>(id) is { } group)
            return (group.File, group.Group);
        if (H5Handles.Get<FileHandle>(id) is { Root: not null } file)
            return (file, file.Root);
        throw new ArgumentException($"{id} is no group or file open for writing.", nameof(id));
    }

    #endregion

    #region reading

    public static bool GroupExists(long fileId, string groupName)
    {
        var file = ReadTarget(fileId);
        lock (file.Sync)
        {
            return file.Reader!.LinkExists(groupName) && file.Reader.Get(groupName) is IH5Group;
        }
    }

    /// <summary>
    /// Reads a whole dataset as an array of its own rank (T[] for one dimension, T[,] for two ...);
    /// (false, null) when the file holds no such dataset.
    /// </summary>
    public static (bool success, Array result) ReadDataset<T>(long fileId, string name)
    {
        var file = ReadTarget(fileId);
        lock (file.Sync)
        {
            if (!file.Reader!.LinkExists(name))
                return (false, null!);

            var dataset = file.Reader.Dataset(name);
            var dims = dataset.Space.Dimensions;
            var flat = dataset.Read<T[]>();
            return (true, dims.Length > 1 ? Reshape(flat, dims) : flat);
        }
    }

    /// <summary>
    /// The number of images in an image dataset: its third dimension for a [rows, columns, images]
    /// stack, else 1.
    /// </summary>
    public static (bool success, ulong result) ReadDatasetImagesGount(long fileId, string name)
    {
        var file = ReadTarget(fileId);
        lock (file.Sync)
        {
            if (!file.Reader!.LinkExists(name))
                return (false, 0);

            var dims = file.Reader.Dataset(name).Space.Dimensions;
            return (true, dims.Length > 2 ? dims[2] : 1);
        }
    }

    /// <summary>
    /// Reads image <paramref name="index"/> of a [rows, columns, images] stack (or the one image
    /// of a [rows, columns] dataset) as T[rows, columns].
    /// </summary>
    public static (bool success, Array result) ReadDatasetImageToArray<T>(long fileId, string name, ulong index)
    {
        var file = ReadTarget(fileId);
        lock (file.Sync)
        {
            if (!file.Reader!.LinkExists(name))
                return (false, null!);

            var dataset = file.Reader.Dataset(name);
            var dims = dataset.Space.Dimensions;
            var rows = dims[0];
            var columns = dims.Length > 1 ? dims[1] : 1;

            T[] flat;
            if (dims.Length > 2)
            {
                var starts = new ulong[dims.Length];
                var blocks = Enumerable.Repeat(1UL, dims.Length).ToArray();
                starts[2] = index;
                blocks[0] = rows;
                blocks[1] = columns;
                flat = dataset.Read<T[]>(new HyperslabSelection(dims.Length, starts, blocks), memoryDims: new[] { rows * columns });
            }
            else if (index == 0)
            {
                flat = dataset.Read<T[]>();
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"\"{name}\" holds a single image.");
            }

            return (true, Reshape(flat, new[] { rows, columns }));
        }
    }

    /// <summary>
    /// The file's groups and datasets as a tree, each element named by its full path, with the
    /// values of its attributes. Children come in name order.
    /// </summary>
    public static Hdf5Element ReadTreeFileStructure(string fileName)
    {
        using var file = H5File.OpenRead(fileName);
        var root = new Hdf5Element("/", null);
        AddAttributes(root, file);
        AddChildren(root, file);
        return root;
    }

    private static void AddChildren(Hdf5Element element, IH5Group group)
    {
        foreach (var child in group.Children().OrderBy(x => x.Name, StringComparer.Ordinal))
        {
            if (child is not (IH5Group or IH5Dataset))
                continue;

            var childElement = new Hdf5Element((element.Name == "/" ? "/" : element.Name + "/") + child.Name, element);
            element.Children.Add(childElement);
            AddAttributes(childElement, child);
            if (child is IH5Group childGroup)
                AddChildren(childElement, childGroup);
        }
    }

    private static void AddAttributes(Hdf5Element element, IH5Object item)
    {
        foreach (var attribute in item.Attributes())
            element.Attributes.Add(new Hdf5AttributeElement(attribute.Name, ReadAttributeValue(attribute)));
    }

    private static object? ReadAttributeValue(IH5Attribute attribute)
    {
        var scalar = attribute.Space.Type == H5DataspaceType.Scalar;
        object Read<TValue>() => scalar ? attribute.Read<TValue>()! : attribute.Read<TValue[]>();

        var type = attribute.Type;
        return type.Class switch
        {
            H5DataTypeClass.String or H5DataTypeClass.VariableLength => Read<string>(),
            H5DataTypeClass.FloatingPoint => type.Size == 4 ? Read<float>() : Read<double>(),
            H5DataTypeClass.FixedPoint => (type.Size, type.FixedPoint.IsSigned) switch
            {
                (1, true) => Read<sbyte>(),
                (1, false) => Read<byte>(),
                (2, true) => Read<short>(),
                (2, false) => Read<ushort>(),
                (4, true) => Read<int>(),
                (4, false) => Read<uint>(),
                (8, true) => Read<long>(),
                _ => Read<ulong>()
            },
            _ => null
        };
    }

    private static FileHandle ReadTarget(long fileId) =>
        H5Handles.Get<FileHandle>(fileId) is { Reader: not null } file
            ? file
            : throw new ArgumentException($"{fileId} is no file open for reading.", nameof(fileId));

    /// <summary>Lays the row-major values out as an array of the given dimensions.</summary>
    private static Array Reshape<T>(T[] flat, ulong[] dims)
    {
        var result = Array.CreateInstance(typeof(T), dims.Select(x => (int)x).ToArray());
        if (typeof(T).IsPrimitive)
        {
            Buffer.BlockCopy(flat, 0, result, 0, Buffer.ByteLength(flat));
            return result;
        }

        var lengths = dims.Select(x => (int)x).ToArray();
        var indices = new int[lengths.Length];
        for (var i = 0; i < flat.Length; i++)
        {
            var rest = i;
            for (var d = lengths.Length - 1; d >= 0; d--)
            {
                indices[d] = rest % lengths[d];
                rest /= lengths[d];
            }

            result.SetValue(flat[i], indices);
        }

        return result;
    }

    #endregion
}
