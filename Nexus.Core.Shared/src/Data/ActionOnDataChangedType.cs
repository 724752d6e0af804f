/*
 * Names whether data was created, updated or deleted; SignalChangedDto carries it as ActionType.
 */
namespace Nexus.Core.Shared.Data
{
    public enum ActionOnDataChangedType
    {
        Created,
        Updated,
        Deleted
    }
}
