/*
 * Stores scripts and script projects through one INexusDb supplied at construction, with no other
 * shared state. Both save paths are upserts: they look the record up by Id, Insert it if absent or
 * Update it otherwise, then read it back. A failed write is logged and raised as ScriptException.
 * Adding, updating or removing a single script inside a project is not supported.
 */
using Nexus.Core.Scripts.Shared.ScriptDescription;
using Nexus.Core.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nexus.Core.Scripts.Shared;
using Serilog;
using System.Linq.Expressions;
using Nexus.Core.Shared;

namespace Nexus.Core.Scripts.Engines;

public class ScriptManager : IScriptManager, IScriptProjectManager
{
	private readonly INexusDb _db;

	public ScriptManager(INexusDb db)
	{
		_db = db;
	}

	#region IScriptProjectManager

	public async Task<ScriptProject> AddProject(ScriptProject proj)
    {
        try
        {
            // A null lookup is the only test for "new". Any non-null result sends the object to
            // Update instead.
            if (await GetProject(proj.Id) == null)//add new
            {
                if (!await _db.Insert(proj))
                {
                    Log.Error("Insert script project error");
                    throw new ScriptException("Insert script project error");
                }
            }
            else if (!await _db.Update(proj))//update current
            {
                Log.Error("Update script project error");
                throw new ScriptException("Update script project error");
            }

            // Reads the project back after the write, so the caller gets the stored copy rather
            // than the object it passed in.
            return await GetProject(proj.Id);
        }
        catch(Exception e)
        {
            Log.Error("Save script project error: " + e.Message + Environment.NewLine + e.StackTrace);
            throw new ScriptException("Save script project error: " + e.Message + Environment.NewLine + e.StackTrace);
        }
    }

    /// <summary>
    /// Because the method is async, the exception is stored in the returned Task. It surfaces when
    /// the Task is awaited, not when the method is called.
    /// </summary>
    public async Task<ScriptProject> AddScript(Guid projectId, Script script, byte orderBefore)
    {
        throw new NotSupportedException();
    }

    public async Task<ScriptProject> UpdateScript(Guid projectId, Script script, byte? orderBefore)
    {
        throw new NotSupportedException();
    }

    public async Task<ScriptProject> RemoveScript(Guid projectId, Guid scriptId)
    {
        throw new NotSupportedException();
    }

    public async Task<ScriptProject> GetProject(Guid id)
    {
        return await _db.Get<ScriptProject>(id);
    }

    public List<ScriptProject> GetProjects(Guid nexusProjectId)
    {
        // Matches on NexusProjectId equality, so every project belonging to that Nexus project is
        // returned.
        return _db.Filter<ScriptProject>(x => x.NexusProjectId == nexusProjectId);
    }

    public async Task<bool> DeleteProject(Guid id)
    {
        return await _db.Delete<ScriptProject>(id);
    }

    #endregion


    #region IScriptManager

    public async Task<Script> SaveScript(Script script)
	{
		try
		{
			if ((await GetScript(script.Id)) == null)//add new
            {
				if (!await _db.Insert(script))
				{
					Log.Error("Insert script error");
					throw new ScriptException("Insert script error");
				}
			}
			else if (!await _db.Update(script))//update current
            {
				Log.Error("Update script error");
				throw new ScriptException("Update script error");
			}

			// Same read-back as in AddProject: the returned Script is the database copy.
			return await GetScript(script.Id);
		}
		catch (Exception e)
		{
			Log.Error("Save script error: " + e.Message + Environment.NewLine + e.StackTrace);
			throw new ScriptException("Save script error: " + e.Message + Environment.NewLine + e.StackTrace);
		}
	}

	public async Task<Script> GetScript(Guid id)
	{
        return await _db.Get<Script>(id);
    }

    public List<Script> GetScripts()
    {
        // The parameterless Get overload returns all stored scripts with no filter.
        return _db.Get<Script>();
    }

    public async Task<bool> DeleteScript(Guid id)
    {
        return await _db.Delete<Script>(id);
    }

    #endregion

}
