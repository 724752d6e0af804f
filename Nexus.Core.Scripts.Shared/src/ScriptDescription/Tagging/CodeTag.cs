/*
 * Describes a named code marker for one language and behaviour. Begin and End return the raw name,
 * or, for region tags, "#region name" and "#endregion name".
 */
using Nexus.Core.Scripts.Shared.enums;

namespace Nexus.Core.Scripts.Shared.ScriptDescription.Tagging;

public class CodeTag
{
   #region singelton

   /// <summary>
   /// Begin and End read these public static strings on every access, so changing them alters the
   /// text of every region tag.
   /// </summary>
   public static string _beginRegion = "#region";
   public static string _endRegion = "#endregion";
   #endregion

   #region fields

   private string _begin;
   private string _end;
   private bool _isRegion;

   #endregion

   #region constructors

   public CodeTag(CodeLang lang, string name, TagBehaviour tagType, bool isRegion = false)
   {
      _begin = name;
      _end = name;
      _isRegion = isRegion;
      this.Lang = lang;
      this.TagType = tagType;
   }

   #endregion

   #region properties

   public string Begin => _isRegion == false ? (_begin as string) ?? "" : $"{_beginRegion} {_begin}";

   public string End => _isRegion == false ? (_end as string) ?? "" : $"{_endRegion} {_end}";
   public TagBehaviour TagType { get; set; }
   public CodeLang Lang { get; set; }

   #endregion
}
