/*
 * Declares three async contracts for scripts. An engine imports a script from a file, builds a
 * template for it, loads it by Guid and runs a whole ScriptProject, returning a string. A manager
 * stores single scripts by Guid. A project manager stores script projects, lists them by a Nexus
 * project id and edits the scripts inside a project.
 */
using Nexus.Core.Scripts.Shared.ScriptDescription;
using Nexus.Core.Shared.Interfaces.Jobs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nexus.Core.Scripts.Engines;

public interface IScriptEngine
{
    Task<Script> Import(string file);
    Task<string> GetScriptTemplate(Script script);
    Task<Script> Load(Guid scriptId);

    /// <summary>
    /// The parser callback receives a sequence of strings together with an Action. environmentName
    /// defaults to null when the caller omits it.
    /// </summary>
    Task<string> Run(ScriptProject project, IJobProgressService handler, Action<IEnumerable<string>, Action> parser, string environmentName = null);
}

public interface IScriptManager
{
    Task<Script> SaveScript(Script script);
    Task<Script> GetScript(Guid id);
    List<Script> GetScripts();
    Task<bool> DeleteScript(Guid id);
}

public interface IScriptProjectManager
{
    Task<ScriptProject> AddProject(ScriptProject proj);
    /// <summary>
    /// orderBefore is a byte here but a nullable byte in UpdateScript, so only an update can omit
    /// the position.
    /// </summary>
    Task<ScriptProject> AddScript(Guid projectId, Script script, byte orderBefore);
    Task<ScriptProject> UpdateScript(Guid projectId, Script script, byte? orderBefore);
    Task<ScriptProject> RemoveScript(Guid projectId, Guid scriptId);

    Task<ScriptProject> GetProject(Guid id);
    List<ScriptProject> GetProjects(Guid nexusProjectId);
    Task<bool> DeleteProject(Guid id);

}
