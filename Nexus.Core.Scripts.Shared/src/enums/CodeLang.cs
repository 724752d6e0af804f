/*
 * Languages a CodeTag can target; every tag in ScriptTags uses Python.
 */
namespace Nexus.Core.Scripts.Shared.enums;

public enum CodeLang
{
   Undefined = 0,
   Python = 1
}
