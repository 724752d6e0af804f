/*
 * Supplies the NullableContextAttribute the C# compiler emits. It holds the default nullable flag
 * for a type or method, applying wherever no NullableAttribute gives its own flags.
 */
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// https://github.com/dotnet/roslyn/blob/main/docs/features/nullable-metadata.md
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte x)
        {
            Flag = x;
        }
    }
}
