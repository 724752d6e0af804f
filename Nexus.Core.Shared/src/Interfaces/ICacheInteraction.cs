/*
 * Contract with Commit and Rollback operations for a cache.
 */
namespace Nexus.Core.Shared.Interfaces
{
    public interface ICacheInteraction
    {
        void Commit();
        void Rollback();
    }
}
