//// These types are needed to support: # nullable 
//// See: https://devblogs.microsoft.com/dotnet/embrace-nullable-reference-types-in-net-standard-2-0/

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Needed so the nullable attributes defined here are treated as embedded in this assembly.
    /// </summary>
    sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
