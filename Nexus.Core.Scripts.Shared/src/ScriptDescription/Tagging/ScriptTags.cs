/*
 * Declares the fixed set of region markers in generated Python scripts: eight read-only tags and
 * two user-code tags. Each is a region CodeTag, so the Begin of UserCode is "#region put you code
 * here". Script uses UserCode and CleanUpCode to extract and replace the user sections, and
 * TagList gathers all ten tags by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nexus.Core.Scripts.Shared.enums;

namespace Nexus.Core.Scripts.Shared.ScriptDescription.Tagging;

public class ScriptTags
{
   #region =========== ReadOnly ===========

   public static CodeTag LibraryDefinitions = new(CodeLang.Python, "Import libraries", TagBehaviour.ReadOnly, true);
   public static CodeTag ScriptInfo = new(CodeLang.Python, "Define script information", TagBehaviour.ReadOnly, true);
   public static CodeTag ScriptSettings = new(CodeLang.Python, "Define script settings", TagBehaviour.ReadOnly, true);
   public static CodeTag SignalsDefinition = new(CodeLang.Python, "Define the input signals", TagBehaviour.ReadOnly, true);
   public static CodeTag OutputDefinition = new(CodeLang.Python, "Define the output signals", TagBehaviour.ReadOnly, true);    
   public static CodeTag UserSciptClassDefinition = new(CodeLang.Python, "User script class definition", TagBehaviour.ReadOnly, true);
   public static CodeTag EntryPointReadData = new(CodeLang.Python, "Extract the input signals and configuration variables", TagBehaviour.ReadOnly, true);
   public static CodeTag EntryPointReturnData = new(CodeLang.Python, "Create a dictionary representing the output signals", TagBehaviour.ReadOnly, true);

   #endregion

   #region =========== Code ===========   

   public static CodeTag UserCode = new(CodeLang.Python, "put you code here", TagBehaviour.UserCode, true);
   public static CodeTag CleanUpCode = new(CodeLang.Python, "cleanup you resources here", TagBehaviour.UserCode, true);

   #endregion
   
   /// <summary>
   /// Static initializers run in declaration order, so this must stay after every tag field or it
   /// would collect nulls. Only fields of type CodeTag are picked, which leaves TagList itself out;
   /// GetFields does not guarantee the order of its results.
   /// </summary>
   public static List<CodeTag> TagList =
      typeof(ScriptTags).GetFields(BindingFlags.Public | BindingFlags.Static)
         .Where(field => field.FieldType == typeof(CodeTag))
         .Select(field => (CodeTag)field.GetValue(null))
         .ToList();


}
