// Stands in for HDF.PInvoke (the HDF5 C API bindings, not served on NuGet): only the H5D/H5S/H5T/H5F
// members CyraVan.VeloxParser and Nexus.CoreApp call. The ids are those of HDF5CSharp's handle table, so a
// file id from Hdf5.OpenFile can be passed to H5D.open; the data comes from PureHDF.
using HDF5CSharp;
using PureHDF;

namespace HDF.PInvoke;

public static class H5F
{
    public enum scope_t
    {
        LOCAL = 0,
        GLOBAL = 1
    }
}

public static class H5D
{
    /// <summary>Opens a dataset of a file opened read-only; -1 when there is none.</summary>
    public static long open(long loc_id, string name)
    {
        var file = H5Handles.Get<FileHandle>(loc_id);
        if (file?.Reader == null)
            return -1;

        lock (file.Sync)
        {
            if (!file.Reader.LinkExists(name) || file.Reader.Get(name) is not IH5Dataset dataset)
                return -1;
            return H5Handles.Add(new DatasetHandle(file, dataset));
        }
    }

    public static long get_space(long dset_id)
    {
        var dataset = H5Handles.Get<DatasetHandle>(dset_id);
        if (dataset == null)
            return -1;

        lock (dataset.File.Sync)
        {
            var space = dataset.Dataset.Space;
            return H5Handles.Add(new SpaceHandle(space.Dimensions, space.MaxDimensions));
        }
    }

    public static long get_type(long dset_id)
    {
        var dataset = H5Handles.Get<DatasetHandle>(dset_id);
        if (dataset == null)
            return -1;

        lock (dataset.File.Sync)
        {
            return H5Handles.Add(TypeHandle.Of(dataset.Dataset.Type));
        }
    }
}

public static class H5S
{
    public static int get_simple_extent_ndims(long space_id) =>
        H5Handles.Get<SpaceHandle>(space_id)?.Dims.Length ?? -1;

    /// <summary>Fills the current and maximum size of each dimension; returns the rank.</summary>
    public static int get_simple_extent_dims(long space_id, ulong[] dims, ulong[] maxdims)
    {
        var space = H5Handles.Get<SpaceHandle>(space_id);
        if (space == null)
            return -1;

        space.Dims.CopyTo(dims, 0);
        space.MaxDims.CopyTo(maxdims, 0);
        return space.Dims.Length;
    }
}

public static class H5T
{
    public enum direction_t
    {
        DEFAULT = 0,
        ASCEND = 1,
        DESCEND = 2
    }

    // The native types of a little-endian machine whose char is signed (char and int8 are one type)
    // and whose hbool_t is one unsigned byte.
    public static readonly long NATIVE_CHAR = Native(H5DataTypeClass.FixedPoint, 1, true);
    public static readonly long NATIVE_INT8 = Native(H5DataTypeClass.FixedPoint, 1, true);
    public static readonly long NATIVE_INT16 = Native(H5DataTypeClass.FixedPoint, 2, true);
    public static readonly long NATIVE_UINT16 = Native(H5DataTypeClass.FixedPoint, 2, false);
    public static readonly long NATIVE_INT32 = Native(H5DataTypeClass.FixedPoint, 4, true);
    public static readonly long NATIVE_UINT32 = Native(H5DataTypeClass.FixedPoint, 4, false);
    public static readonly long NATIVE_FLOAT = Native(H5DataTypeClass.FloatingPoint, 4, false);
    public static readonly long NATIVE_DOUBLE = Native(H5DataTypeClass.FloatingPoint, 8, false);
    public static readonly long NATIVE_HBOOL = Native(H5DataTypeClass.FixedPoint, 1, false);

    /// <summary>1 when both ids name the same type (class, size, sign), 0 when not, -1 for an unknown id.</summary>
    public static int equal(long type_id1, long type_id2)
    {
        var first = H5Handles.Get<TypeHandle>(type_id1);
        var second = H5Handles.Get<TypeHandle>(type_id2);
        if (first == null || second == null)
            return -1;
        return first == second ? 1 : 0;
    }

    /// <summary>The stored types read here are little-endian already, so the native type is a copy.</summary>
    public static long get_native_type(long type_id, direction_t direction)
    {
        var type = H5Handles.Get<TypeHandle>(type_id);
        return type == null ? -1 : H5Handles.Add(type);
    }

    private static long Native(H5DataTypeClass typeClass, ulong size, bool signed) =>
        H5Handles.Add(new TypeHandle(typeClass, size, signed));
}
