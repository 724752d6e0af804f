/*
 * Contract for types that return a copy of themselves as T.
 */
namespace Nexus.Core.Shared.Interfaces
{
    public interface ICopyable<T>
    {
        T Copy();
    }
}
