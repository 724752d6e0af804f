// Stands in for HDF5CSharp's file-tree types (HDF5CSharp package, not served on NuGet): one element
// per group or dataset, named by its full path ("/Data/Image"), with its attributes read eagerly.
using System.Collections.Generic;

namespace HDF5CSharp.DataTypes;

public class Hdf5Element
{
    public Hdf5Element(string name, Hdf5Element? parent)
    {
        Name = name;
        Parent = parent;
    }

    public string Name { get; }
    public Hdf5Element? Parent { get; }
    public List<Hdf5Element> Children { get; } = new();
    public List<Hdf5AttributeElement> Attributes { get; } = new();
}

/// <summary>
/// An attribute and its value as stored: string, a number of the stored width (a DateTime is
/// stored as its ticks, a long), or an array of those; null for a type the stand-in does not read.
/// </summary>
public class Hdf5AttributeElement
{
    public Hdf5AttributeElement(string name, object? value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }
    public object? Value { get; }
}
