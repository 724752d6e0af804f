/*
 * GetId formats the inherited Id with the "N" format string and upper-cases the result using
 * invariant culture rules.
 */
using System;
using Nexus.Core.Shared;

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

public class ScriptProject : DbEntity
{
      
   public string GetId()
   {
      return this.Id.ToString("N").ToUpperInvariant();
   }

   public string Name { get; set; }

   public string Description { get; set; }

   public ScriptChain Chain { get; set; }

}
