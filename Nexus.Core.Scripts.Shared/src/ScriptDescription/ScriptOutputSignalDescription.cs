using Newtonsoft.Json;

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

public class ScriptOutputSignalDescription : BaseScriptSignalDescription
{
   #region properties

   [JsonProperty("value")]
   public string Value { get; set; }

   #endregion properties


   #region methods
   /// <summary>
   /// Id is ignored. Value treats null, empty and whitespace-only as equal.
   /// </summary>
   public override bool Equals(object obj)
   {
      var other = obj as ScriptOutputSignalDescription;

      if (other == null)
         return false;

      // Call the base class's Equals to compare inherited properties
      if (!base.Equals(other))
         return false;

      // Compare Value (not inherited, so do it here)
      if (!AreNullOrWhitespaceEqual(this.Value, other.Value))
         return false;

      return true;
   }

   /// <summary>
   /// This hides the base Copy. Through a BaseScriptSignalDescription reference, the base version
   /// runs and leaves Value null.
   /// </summary>
   public ScriptOutputSignalDescription Copy()
   {
      var result = (ScriptOutputSignalDescription)this.CreateCopy();

      this.CopyBaseProperties(result);

      // Additional property specific to ScriptOutputSignalDescription
      result.Value = this.Value;

      return result;
   }

   protected override BaseScriptSignalDescription CreateCopy()
   {
      return new ScriptOutputSignalDescription();
   }

   #endregion methods
}
