/*
 * Workspace component kinds, numbered like WorkspaceComponentInternalType, with Undefined as zero.
 */
namespace Nexus.Core.Shared
{
    public enum WorkspaceComponentsTypeEnum
    {
        Undefined = 0,
        ImageViewer = 1,
        ParameterVsParameter = 2,
        ParameterVsTime = 3,
    }
}
