/*
 * Lists the saved workspace components plus the optional Guid of the active one.
 */
using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared.Data.ApplicationState
{
    public class WorkspaceSavingState
    {
        public List<WorkspaceSavingComponent> Components { get; set; }
        public Guid? CurrentComponent { get; set; }
    }
}
