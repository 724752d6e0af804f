/*
 * Groups scripts with an order map keyed by string, an engine version and a default environment
 * name; holds data only.
 */
using System;
using System.Collections.Generic;
using Nexus.Core.Scripts.Shared.enums;

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

public class ScriptChain
{
   public Guid Id { get; set; }
   public List<Script> Scripts { get; set; }
   public Dictionary<string, byte> ScriptOrder { get; set; }
   public PythonEngineVersion EngineVersion { get; set; }
   public string DefaultEnvironment { get; set; }
}
