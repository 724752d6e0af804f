/*
 * Shared base for script input and output signal descriptions, carrying id, name, signal type and
 * description. It derives a script variable name and a file name from Name, and compares
 * descriptions by Name, SignalType and Description but not Id. Copying works as a template: Copy
 * asks the subclass's CreateCopy for an empty instance of its own type, then CopyBaseProperties
 * fills in the four base properties.
 */
using System;
using Newtonsoft.Json;
using Nexus.Core.Signals.Types;

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

public abstract class BaseScriptSignalDescription
{
   #region properties

   [JsonProperty("id")]
   public Guid Id { get; set; }

   [JsonProperty("name")]
   public string Name { get; set; }

   [JsonProperty("type")]
   public SignalType SignalType { get; set; }

   [JsonProperty("description")]
   public string Description { get; set; }
   #endregion properties

   #region methods

   /// <summary>
   /// Lowercases the first character of Name, drops every space and applies ToValidVariableName, so
   /// "Heart Rate" gives "signal_heartRate". The "signal_" prefix makes the first character a
   /// letter, so no underscore is prepended. An empty Name throws on Name[0].
   /// </summary>
   public string GetScriptSignalName() => ("signal_" + char.ToLower(this.Name[0]).ToString() + string.Join(" ", this.Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Substring(1).Replace(" ", "")).ToValidVariableName();
   /// <summary>
   /// Gives the same name without the prefix or the character cleanup, so "Heart Rate" becomes
   /// "heartRate".
   /// </summary>
   public string GetFileName() => (char.ToLower(this.Name[0]).ToString() + string.Join(" ", this.Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Substring(1).Replace(" ", ""));

   public virtual bool Equals(object obj)
   {
      var other = obj as BaseScriptSignalDescription;

      if (other == null)
         return false;

      // Compare Name
      if (!string.Equals(this.Name, other.Name))
         return false;

      // Compare SignalType
      if (this.SignalType != other.SignalType)
         return false;

      // Compare Description (handling null or empty strings)
      if (!AreNullOrWhitespaceEqual(this.Description, other.Description))
         return false;

      return true;
   }

   protected abstract BaseScriptSignalDescription CreateCopy();

   /// <summary>
   /// Null, empty and whitespace-only strings all count as equal; any other strings must match
   /// exactly, case and spaces included.
   /// </summary>
   protected static bool AreNullOrWhitespaceEqual(string a, string b)
   {
      bool aIsNullOrEmpty = string.IsNullOrWhiteSpace(a);
      bool bIsNullOrEmpty = string.IsNullOrWhiteSpace(b);

      // If both are null or empty, consider them equal
      if (aIsNullOrEmpty && bIsNullOrEmpty)
         return true;

      // If one is null or empty, but the other isn't, they are not equal
      if (aIsNullOrEmpty || bIsNullOrEmpty)
         return false;

      // If neither is null or empty, compare their contents
      return string.Equals(a, b);
   }

   
   public BaseScriptSignalDescription Copy()
   {
      var result = this.CreateCopy();
      this.CopyBaseProperties(result);

      return result;
   }
   protected void CopyBaseProperties(BaseScriptSignalDescription target)
   {
      if (target == null)
         throw new ArgumentNullException(nameof(target));

      target.Id = this.Id;
      target.Name = this.Name;
      target.SignalType = this.SignalType;
      target.Description = this.Description;
   }

   #endregion methods
}
