using System;
using Newtonsoft.Json;
using Nexus.Core.Scripts.Shared.enums;

namespace Nexus.Core.Scripts.Shared;

public class ScriptConfigVariable
{
   [JsonProperty("id")]
   public Guid Id { get; set; }

   [JsonProperty("name")]
   public string Variable { get; set; }

   /// <summary>
   /// Requires a non-empty Variable. Example: "Sample Rate" becomes "sampleRate" (first letter
   /// lowered, spaces removed), then any character outside [a-zA-Z0-9_] is replaced.
   /// </summary>
   public string ScriptVariableName => (char.ToLower(this.Variable[0]).ToString() + string.Join(" ", this.Variable.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Substring(1).Replace(" ", "")).ToValidVariableName();

   [JsonProperty("type")]
   public ScriptVariableType VariableType { get; set; }

   [JsonProperty("description")]
   public string Description { get; set; }

   [JsonProperty("value")]
   public string Value { get; set; }

   /// <summary>
   /// Id is ignored. Description and Value treat null, empty and whitespace-only as equal; Variable
   /// and VariableType must match exactly.
   /// </summary>
   public override bool Equals(object obj)
   {
      var other = obj as ScriptConfigVariable;

      if (other == null)
         return false;

      // Compare Variable names
      if (!string.Equals(this.Variable, other.Variable))
         return false;

      // Compare VariableType
      if (this.VariableType != other.VariableType)
         return false;

      // Compare Description (handling null or empty strings)
      if (!AreNullOrWhitespaceEqual(this.Description, other.Description))
         return false;

      // Compare Value (handling null or empty strings)
      if (!AreNullOrWhitespaceEqual(this.Value, other.Value))
         return false;

      return true;
   }

   /// <summary>
   /// Non-blank strings are compared ordinally and exactly, so "a" and "a " differ, while "" and "
   /// " are equal.
   /// </summary>
   private static bool AreNullOrWhitespaceEqual(string a, string b)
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

   /// <summary>
   /// Field-by-field copy that keeps the same Id.
   /// </summary>
   internal ScriptConfigVariable Copy()
   {
      return new ScriptConfigVariable
      {
         Id  = this.Id,
         Variable  = this.Variable,
         VariableType  = this.VariableType,
         Description  = this.Description,
         Value  = this.Value
      };
   }
}
