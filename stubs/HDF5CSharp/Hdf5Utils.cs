// Stands in for HDF5CSharp's Hdf5Utils (HDF5CSharp package, not served on NuGet): only what
// Nexus.CoreApp calls through `using static HDF5CSharp.Hdf5Utils`.
namespace HDF5CSharp;

public static class Hdf5Utils
{
    /// <summary>
    /// Makes a value writable as a string attribute: null becomes "" (the readers treat a missing
    /// and an empty value alike), any other text is kept as it is so it reads back unchanged.
    /// </summary>
    public static string NormalizedName(string? name) => name ?? string.Empty;
}
