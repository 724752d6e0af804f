/*
 * Exercises NexusDb and ScriptManager on the temporary app-data folder. The first test goes
 * through insert, get, update, filter and delete for a small entity, and checks that the current
 * user and the time are stamped on creation and on change. The second saves a script twice and a
 * project twice, checking that the first save inserts and the second updates, then deletes the
 * project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nexus.Core.Db;
using Nexus.Core.Scripts.Engines;
using Nexus.Core.Scripts.Shared;
using Nexus.Core.Scripts.Shared.ScriptDescription;
using Nexus.Core.Shared;

namespace Nexus.Core.Tests;

public class NexusDbTests
{
    /// <summary>
    /// Smallest entity carrying the DbEntity fields, with one text value to follow across updates.
    /// </summary>
    public class Note : DbEntity
    {
        public string Text { get; set; }
    }

    private class User : IUserIdentity
    {
        /// <summary>
        /// A new id per instance, so the CreatedBy and ModifiedBy stamps can only match this user.
        /// </summary>
        public Guid UserId { get; } = Guid.NewGuid();
        public string Name => "tester";
        public string Email => "tester@localhost";
        public Guid IdSub => Guid.Empty;
    }

    [Fact]
    public async Task CreateReadUpdateDelete_StampsUserAndTime()
    {
        TestFolders.Init();
        var user = new User();
        var db = new NexusDb(user, Guid.NewGuid());
        var project = Guid.NewGuid();
        var note = new Note { Id = Guid.NewGuid(), NexusProjectId = project, Text = "first" };
        // Starts one second early so that CreatedOn can be checked against a window despite clock
        // resolution.
        var before = DateTime.Now.AddSeconds(-1);

        Assert.True(await db.Insert(note));
        // A second insert with the same Id returns false rather than overwriting the first.
        Assert.False(await db.Insert(note));
        // No project is set here, so this note falls outside the filter below but still counts in
        // the total of 2.
        Assert.True(await db.Insert(new Note { Id = Guid.NewGuid(), Text = "other project" }));
        var read = await db.Get<Note>(note.Id);
        Assert.Equal(("first", user.UserId), (read.Text, read.CreatedBy));
        Assert.InRange(read.CreatedOn, before, DateTime.Now.AddSeconds(1));
        // Stays null until the first update.
        Assert.Null(read.ModifiedBy);

        read.Text = "second";
        Assert.True(await db.Update(read));
        // Only the first note has this project id, so Single succeeds.
        var updated = db.Filter<Note>(x => x.NexusProjectId == project).Single();
        Assert.Equal(("second", user.UserId), (updated.Text, updated.ModifiedBy));
        Assert.Equal(2, db.Get<Note>().Count);

        Assert.True(await db.Delete<Note>(note.Id));
        // Deleting an id that is already gone returns false.
        Assert.False(await db.Delete<Note>(note.Id));
        Assert.Null(await db.Get<Note>(note.Id));
    }

    [Fact]
    public async Task ScriptManager_SavesScriptsAndProjectsInsertingThenUpdating()
    {
        TestFolders.Init();
        var manager = new ScriptManager(new NexusDb(new User(), Guid.NewGuid()));
        var script = new Script { Id = Guid.NewGuid(), Info = new ScriptInfo { Title = "Peak finder", Version = "1" }, UserDefinedCode = "x = 1" };

        // The first save inserts, and the returned script equals the one passed in.
        var saved = await manager.SaveScript(script);
        Assert.True(script.Equals(saved));
        script.UserDefinedCode = "x = 2";
        // Saving the same Id again updates it in place, so the list still holds a single script.
        Assert.Equal("x = 2", (await manager.SaveScript(script)).UserDefinedCode);
        Assert.Single(manager.GetScripts());

        var nexusProject = Guid.NewGuid();
        // ScriptOrder is keyed by the script id as a string and gives its position in the chain.
        var project = new ScriptProject { Id = Guid.NewGuid(), NexusProjectId = nexusProject, Name = "P", Chain = new ScriptChain { Id = Guid.NewGuid(), Scripts = new List<Script> { script }, ScriptOrder = new() { { script.Id.ToString(), 0 } } } };
        var p = await manager.AddProject(project);
        Assert.Equal(("P", script.UserDefinedCode), (p.Name, p.Chain.Scripts.Single().UserDefinedCode));
        project.Name = "P2";
        // Adding a project whose Id already exists updates it, which sets ModifiedOn.
        Assert.NotNull((await manager.AddProject(project)).ModifiedOn);
        Assert.Equal("P2", manager.GetProjects(nexusProject).Single().Name);
        Assert.True(await manager.DeleteProject(project.Id));
        Assert.Empty(manager.GetProjects(nexusProject));
    }
}
