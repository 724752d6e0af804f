using System;
using System.Text.RegularExpressions;

namespace Nexus.Core.Scripts.Shared;

/// <summary>
/// Throws ArgumentException on null or empty input. Example: "3 volts" becomes "_3 volts", then
/// "_3_volts"; "-x" becomes "__x".
/// </summary>
public static class CodeConventionHelper
{
   public static string ToValidVariableName(this string input)
   {
      if (string.IsNullOrEmpty(input))
      {
         throw new ArgumentException("InputSignals string cannot be null or empty.");
      }

      // Check if the first character is valid
      if (!char.IsLetter(input[0]) && input[0] != '_')
      {
         input = "_" + input; // Prepend an underscore if the first character is invalid
      }

      // Remove invalid characters
      string result = Regex.Replace(input, "[^a-zA-Z0-9_]", "_");

      return result;
   }
}
