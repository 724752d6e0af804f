using System;

namespace Microsoft.CodeAnalysis;

/// <summary>
/// Indicates that a declaration should be filtered out during metadata to symbol mapping if the compilation
/// in which the symbol is being loaded contains a declaration shadowing this declaration.
/// </summary>
internal sealed class EmbeddedAttribute : Attribute
{
    /// <summary>
    /// Takes no arguments, so it is applied bare.
    /// </summary>
    public EmbeddedAttribute()
    {
    }
}
