using System;
using Newtonsoft.Json;

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

/// <summary>
/// Contains information about a script.
/// </summary>
public class ScriptInfo
{
      [JsonProperty("title")]
   public string Title { get; set; }

   [JsonProperty("author")]
   public string Author { get; set; }

      [JsonProperty("date_created")]
   public DateTime CreatedOn { get; set; }

   [JsonProperty("description")]
   public string Description { get; set; }

   [JsonProperty("version")]
   public string Version { get; set; }

   [JsonProperty("category")]
   public string Category { get; set; }

   /// <summary>
   /// Requires a non-empty Title. Example: "Peak Detection" becomes "peakDetection". Unlike signal
   /// and variable names, no character replacement is applied.
   /// </summary>
   public string ScriptName => (char.ToLower(this.Title[0]).ToString() + string.Join(" ", this.Title.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Substring(1).Replace(" ", ""));

   /// <summary>
   /// Determines whether this instance and another specified ScriptInfo
   /// object have the same values for all properties.
   /// </summary>
   /// <param name="obj">The ScriptInfo object to compare with the current instance.</param>
   /// <returns>True if the specified object has the same values for all properties
   /// as the current instance; otherwise, false.
   /// </returns>
   public override bool Equals(object obj)
   {
      var other = obj as ScriptInfo;

      if (other == null)
         return false;

      // All string comparisons here are exact and ordinal. Unlike the signal descriptions, null,
      // empty and whitespace count as different values.
      if (!string.Equals(this.Title, other.Title))
         return false;

      if (!string.Equals(this.Author, other.Author))
         return false;

      // DateTime.Equals compares ticks only and ignores Kind, so a UTC value and a local value
      // with the same ticks are equal.
      if (!DateTime.Equals(this.CreatedOn, other.CreatedOn))
         return false;

      if (!string.Equals(this.Description, other.Description))
         return false;

      if (!string.Equals(this.Version, other.Version))
         return false;

      if (!string.Equals(this.Category, other.Category))
         return false;

      return true;
   }

   /// <summary>
   /// Copies every property; there is no Id to carry over.
   /// </summary>
   internal ScriptInfo Copy()
   {
      return new ScriptInfo
      {
         Title = this.Title,
         Author = this.Author,
         CreatedOn = this.CreatedOn,
         Description = this.Description,
         Version = this.Version,
         Category = this.Category
      };
   }
}
