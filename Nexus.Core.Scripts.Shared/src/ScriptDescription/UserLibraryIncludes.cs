/*
 * Pairs a library id with include code; Copy gives Script.Copy a new instance holding the same two
 * values.
 */
using System;

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

public class UserLibraryIncludes
{
   public Guid UserLibraryId { get; set; }

   public string IncludeCode { get; set; }

   internal UserLibraryIncludes Copy()
   {
      return new UserLibraryIncludes
      {
         UserLibraryId = this.UserLibraryId,
         IncludeCode = this.IncludeCode
      };
   }
}
