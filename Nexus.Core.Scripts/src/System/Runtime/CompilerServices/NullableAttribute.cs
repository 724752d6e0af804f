/*
 * Supplies the NullableAttribute the C# compiler emits to record nullable annotations. It holds
 * one flag byte per type position, and the single-byte form covers every position with one value.
 */
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// https://github.com/dotnet/roslyn/blob/main/docs/features/nullable-metadata.md
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte x)
        {
            // Wraps the one byte in a one-element array, so NullableFlags is an array whichever
            // constructor ran.
            NullableFlags = new byte[] { x };
        }

        public NullableAttribute(byte[] x)
        {
            NullableFlags = x;
        }
    }
}
