/*
 * Maps the name, version and warning fields of a JSON object; EngineVersion has no setter and is
 * always Version3.
 */
using Newtonsoft.Json;
using Nexus.Core.Scripts.Shared.enums;

namespace Nexus.Core.Scripts.Shared;

public class CondaEnv
{
      [JsonProperty("name")]
   public string Name { get; set; }

   [JsonProperty("version")]
   public string PythonVersion { get; set; }

   [JsonProperty("warning")]
   public string Warning { get; set; }

   public PythonEngineVersion EngineVersion => PythonEngineVersion.Version3;
}
