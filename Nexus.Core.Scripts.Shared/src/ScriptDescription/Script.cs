/*
 * Holds one script's description and merges its user-edited code sections into generated text.
 * SetCode pulls the text between the UserCode tags and the text between the CleanUpCode tags out
 * of a full script. GetScriptCode later writes those sections back into a pregenerated script by
 * replacing the same regions. Copy builds a deep copy through the Copy methods of the parts, and
 * Equals compares the parts without regard to signal order.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Nexus.Core.Scripts.Shared.ScriptDescription.Tagging;
using Nexus.Core.Shared;
#endregion

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

public class Script : DbEntity
{
   /// <summary>
   /// Holds the text last built by GetScriptCode; each call overwrites it.
   /// </summary>
   private string _rawCode;


   public ScriptInfo Info { get; set; }
   public ScriptConfig Config { get; set; }
   public List<ScriptInputSignalDescription> InputSignals { get; set; }
   public List<ScriptOutputSignalDescription> OutputSignals { get; set; }
   public List<UserLibraryIncludes> UserLibraries { get; set; }
   /// <summary>
   /// Starts from pregenerated and replaces the user region, then the cleanup region, through
   /// ReplaceRegionContent. A null or empty section leaves the generated body of that region as it
   /// is. Sections taken by SetCode end with a newline, which keeps the end tag on its own line.
   /// </summary>
   public string GetScriptCode(string pregenerated)
   {
      _rawCode = pregenerated;
      if (!string.IsNullOrEmpty(this.UserDefinedCode))
      {
         _rawCode = this.ReplaceRegionContent(_rawCode, ScriptTags.UserCode.Begin, ScriptTags.UserCode.End, this.UserDefinedCode);
      }

      if (!string.IsNullOrEmpty(this.CleanUpCode))
      {
         _rawCode = this.ReplaceRegionContent(_rawCode, ScriptTags.CleanUpCode.Begin, ScriptTags.CleanUpCode.End, this.CleanUpCode);
      }

      return _rawCode;
   }

   /// <summary>
   /// If a marker pair is absent, that section becomes an empty string, so GetScriptCode keeps the
   /// generated body for it.
   /// </summary>
   public void SetCode(string rawCode)
   {
      this.UserDefinedCode = this.ExtractSection(rawCode, ScriptTags.UserCode.Begin, ScriptTags.UserCode.End);
      this.CleanUpCode = this.ExtractSection(rawCode, ScriptTags.CleanUpCode.Begin, ScriptTags.CleanUpCode.End);
   }

   public string UserDefinedCode { get; set; }

   public string CleanUpCode { get; set; }

   #region methodes
   /// <summary>
   /// Copies Id and duplicates Info, Config and UserLibraries through their own Copy methods; the
   /// code strings are immutable and are shared.
   /// </summary>
   public Script Copy()
   {
      var script = new Script { Id = this.Id };
      script.Info = this.Info?.Copy();
      script.Config = this.Config?.Copy();
      // Null entries stay null because of x?.Copy().
      script.UserLibraries = this.UserLibraries?.Select(x => x?.Copy()).ToList();
      script.UserDefinedCode = this.UserDefinedCode;
      script.CleanUpCode = this.CleanUpCode;

      // check if any signals are null, and create a new list if so, so we don't have to check for null everywhere
      // ... and then make a deep copy of all signals
      if (this.InputSignals != null )
      {
         // Only a non-null list is rebuilt, element by element; a null signal list stays null on
         // the copy.
         script.InputSignals = new List<ScriptInputSignalDescription>();

         if(this.InputSignals.Any())
         {
            // Each input copy refers to the same ExperimentSignal object as its source.
            foreach(var i in this.InputSignals)
               script.InputSignals.Add(i.Copy());
         }
      }

      if (this.OutputSignals != null)
      {
         script.OutputSignals = new List<ScriptOutputSignalDescription>();

         if(this.OutputSignals.Any())
         {
            foreach(var o in this.OutputSignals)
               script.OutputSignals.Add(o.Copy());
         }
      }

      return script;
   }

   /// <summary>
   /// Id and UserLibraries take no part in the comparison. object.Equals treats two null Info or
   /// Config values as equal and otherwise calls their Equals. The code strings compare ordinally,
   /// with null and empty counted as different.
   /// </summary>
   public override bool Equals(object obj)
   {
      var other = obj as Script;

      if (other == null)
         return false;

      // Use the existing Equals methods on the properties where available
      if (!object.Equals(this.Info, other.Info))
         return false;

      if (!object.Equals(this.Config, other.Config))
         return false;

      // Compare InputSignals lists
      if (!this.SignalsEquals(this.InputSignals, other.InputSignals))
         return false;

      // Compare OutputSignals lists
      if (!this.SignalsEquals(this.OutputSignals, other.OutputSignals))
         return false;

      // Compare UserDefinedCode
      if (this.UserDefinedCode != other.UserDefinedCode)
         return false;

      // Compare CleanUpCode
      if (this.CleanUpCode != other.CleanUpCode)
         return false;

      return true;
   }


   /// <summary>
   /// Ignores order: the lists match when their counts agree and each left item has an equal item
   /// on the right, judged by the subclass Equals. A match is not used up, so [A, A] against [A, B]
   /// returns true.
   /// </summary>
   private bool SignalsEquals<T>(List<T> left, List<T> right) where T : BaseScriptSignalDescription
   {
      if (left == null && right == null)
         return true;
      if (left == null || right == null)
         return false;
      if (left.Count != right.Count)
         return false;

      // Compare each signal in the lists
      foreach (var l in left)
      {
         bool found = false;

         foreach (var r in right)
         {
            if (l.Equals(r))
            {
               found = true;
               break;
            }

         }
         if (!found)
            return false;
      }
      return true;
   }


   /// <summary>
   /// Writes codeToInsert after the first line whose trimmed text equals regionStartTag. Every
   /// original line is kept, the old region body included, because codeInserted turns true at that
   /// same step. Each line is written back with Environment.NewLine, so the result ends with a
   /// newline.
   /// </summary>
   public string InsertCodeIntoRegion(string originalCode, string regionStartTag, string regionEndTag, string codeToInsert)
   {
      var lines = originalCode.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
      var result = new StringBuilder();
      bool insideRegion = false;
      bool codeInserted = false;

      for (int i = 0; i < lines.Length; i++)
      {
         var line = lines[i];

         if (line.Trim() == regionStartTag)
         {
            insideRegion = true;
            result.AppendLine(line);

            if (!codeInserted)
            {
               result.AppendLine(codeToInsert);
               codeInserted = true; // this will prevent duplicate code insertions if there are nested regions
            }
         }
         else if (line.Trim() == regionEndTag)
         {
            insideRegion = false;
            result.AppendLine(line);
         }
         else if (!insideRegion || codeInserted)
         {
            result.AppendLine(line);   // this will retain original content outside the region
         }
      }

      return result.ToString();
   }

   /// <summary>
   /// Keeps each start tag line and each end tag line and swaps what lies between them for
   /// newContent, for every tag pair in the text. For example,
   /// "a\n&lt;start&gt;\nold\n&lt;end&gt;\nb" becomes "a\n&lt;start&gt;\n" + newContent +
   /// "&lt;end&gt;\nb". Tags match ordinally anywhere within a line.
   /// </summary>
   public string ReplaceRegionContent(string originalCode, string regionStartTag, string regionEndTag, string newContent)
   {
      var result = new StringBuilder();
      int index = 0;
      bool insideRegion = false;
      string regionStartLine = "";  // Store the original start line
      string regionEndLine = "";    // Store the original end line

      while (index < originalCode.Length)
      {
         if (!insideRegion)
         {
            int startTagIndex = originalCode.IndexOf(regionStartTag, index, StringComparison.Ordinal);

            if (startTagIndex == -1)
            {
               result.Append(originalCode.Substring(index));

               break;
            }

            // Steps back to the character after the previous '\n', so the whole tag line is
            // copied, indentation included.
            int lineStart = originalCode.LastIndexOf('\n', startTagIndex);
            lineStart = lineStart == -1 ? 0 : lineStart + 1;
            int lineEnd = originalCode.IndexOf('\n', startTagIndex);
            regionStartLine = lineEnd == -1 ? originalCode.Substring(lineStart) : originalCode.Substring(lineStart, lineEnd - lineStart + 1);
            result.Append(originalCode.Substring(index, lineStart - index));
            result.Append(regionStartLine);
            result.Append(newContent);
            // Jumping past the start line skips the old body until the end tag is found.
            index = lineEnd == -1 ? originalCode.Length : lineEnd + 1;
            insideRegion = true;
         }
         else
         {
            int endTagIndex = originalCode.IndexOf(regionEndTag, index, StringComparison.Ordinal);

            // Without a matching end tag, the rest of the text, old body included, follows
            // newContent unchanged.
            if (endTagIndex == -1)
            {
               result.Append(originalCode.Substring(index));

               break;
            }

            int lineStart = originalCode.LastIndexOf('\n', endTagIndex);
            lineStart = lineStart == -1 ? 0 : lineStart + 1;
            int lineEnd = originalCode.IndexOf('\n', endTagIndex);
            regionEndLine = lineEnd == -1 ? originalCode.Substring(lineStart) : originalCode.Substring(lineStart, lineEnd - lineStart + 1);
            result.Append(regionEndLine);
            index = lineEnd == -1 ? originalCode.Length : lineEnd + 1;
            insideRegion = false;
         }
      }

      return result.ToString();
   }

   /// <summary>
   /// Returns the lines between the first end marker and the nearest start marker above it, with
   /// the markers left out and a newline after each inner line. For the lines x, &lt;start&gt;, a,
   /// b, &lt;end&gt; it returns "a\nb\n". Marker lines must match after trimming, and a missing
   /// pair gives an empty string.
   /// </summary>
   private string ExtractSection(string code, string startMarker, string endMarker)
   {
      var lines = code.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

      // Find the lines that contain the start and end markers
      int startIndex = -1, endIndex = -1;
      for (int i = 0; i < lines.Length; i++)
      {
         if (lines[i].Trim() == startMarker)
         {
            startIndex = i;
         }
         else if (lines[i].Trim() == endMarker && startIndex != -1)
         {
            endIndex = i;
            break;
         }
      }

      if (startIndex == -1 || endIndex == -1)
         return string.Empty;   // Markers not found

      // Calculate the positions of the start and end markers in the original code
      int startPosition = 0;
      // Sums the length of each line up to and including the start marker, each with its line
      // break, which locates the first inner line in the rejoined text.
      for (int i = 0; i < startIndex + 1; i++)
      {
         startPosition += lines[i].Length + this.GetLineEndingLength(lines, i);
      }
      int length = startPosition;
      for (int i = startIndex + 1; i < endIndex; i++)
      {
         length += lines[i].Length + this.GetLineEndingLength(lines, i);
      }

      // Extract the section
      var result = string.Join(this.GetLineEnding(lines), lines);

      // length holds an end position, so subtracting startPosition gives the size of the section.
      return result.Substring(startPosition, length - startPosition);
   }

   private string GetLineEnding(string[] lines)
   {
      // Assume that all lines have the same line ending.
      // This is generally true for most files.
      if (lines.Length < 2)
         return Environment.NewLine;   // Return the platform default if there are no line endings to check

      var firstLineIndex = lines[0].IndexOf('\n');

      if (firstLineIndex > 0 && lines[0][firstLineIndex - 1] == '\r')
         return "\r\n";

      return "\n";
   }

   /// <summary>
   /// Adds the break length for every line except the last, matching string.Join, which puts no
   /// break after the final line.
   /// </summary>
   private int GetLineEndingLength(string[] lines, int lineIndex)
   {
      if (lineIndex < lines.Length - 1)
         return this.GetLineEnding(lines).Length;

      return 0;   // Last line has no newline
   }

   #endregion methodes
}
