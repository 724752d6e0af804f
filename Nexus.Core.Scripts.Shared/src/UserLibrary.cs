/*
 * Stored library record holding a name, a description and raw code text.
 */
using Nexus.Core.Shared;

namespace Nexus.Core.Scripts.Shared;

public class UserLibrary : DbEntity
{
   public string Name { get; set; }
   public string Description { get; set; }
   public string RawCode { get; set; }
}
