/*
 * Value types for config variables, each with a Description text; List also carries EnumIgnore,
 * and numbering starts at 1.
 */
using System.ComponentModel;
using Nexus.Core.Shared;

namespace Nexus.Core.Scripts.Shared.enums;

public enum ScriptVariableType
{
   [Description("Bool")]
   Boolean = 1,
   [Description("Int")]
   Int = 2,
   [Description("Float")]
   Float = 3,
   [Description("String")]
   String = 4,
   [EnumIgnore]
   [Description("List")]
   List  = 5
}
