/*
 * Contract to run scripts for a project id with a progress handler and an optional environment
 * name.
 */
using Nexus.Core.Data;
using Nexus.Core.Shared.Interfaces.Jobs;
using System;

namespace Nexus.Core.Shared.Interfaces.Plugins
{
    public interface IScriptsRunner
    {
        void Run(Guid projectId, AJobProgressHandler handler, string environmentName = null);
    }
}
