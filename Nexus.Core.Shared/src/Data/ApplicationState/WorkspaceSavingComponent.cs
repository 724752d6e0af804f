/*
 * Records one workspace component by Guid and its kind; the kind enum has the same names and
 * values as WorkspaceComponentsTypeEnum.
 */
using System;

namespace Nexus.Core.Shared.Data.ApplicationState
{
    public enum WorkspaceComponentInternalType
    {
        Undefined,
        ImageViewer,
        ParameterVsParameter,
        ParameterVsTime,
    }

    public class WorkspaceSavingComponent
    {
        public Guid Id { get; set; }
        public WorkspaceComponentInternalType InternalType { get; set; }
    }
}
