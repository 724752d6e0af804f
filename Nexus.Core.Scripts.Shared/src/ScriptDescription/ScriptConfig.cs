using System.Collections.Generic;
using System.Linq;

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

public class ScriptConfig
{
    #region properties

    public List<ScriptConfigVariable> Variables { get; set; }

    #endregion properties

    #region methods

    /// <summary>
    /// Null and empty Variables lists count as equal. Matching uses ScriptConfigVariable.Equals,
    /// which ignores Id.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as ScriptConfig;

        if (other == null)
            return false;

        // Compare Variables lists
        bool thisVarsEmpty = this.Variables == null || this.Variables.Count == 0;
        bool otherVarsEmpty = other.Variables == null || other.Variables.Count == 0;

        // Return true if both lists are considered empty (null or zero elements)
        if (thisVarsEmpty && otherVarsEmpty)
            return true;

        // If only one list is empty, return false
        if (thisVarsEmpty || otherVarsEmpty)
            return false;

        // Check if both lists have the same number of variables
        if (this.Variables.Count != other.Variables.Count)
            return false;

        // Compare each variable in the lists by iterating over both lists
        // This assumes that the order of variables in both lists is not important.
        foreach (var var in this.Variables)
        {
            bool found = false;
            foreach (var v in other.Variables)
            {
                if (var.Equals(v))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
                return false;
        }

        // If no differences are found, return true
        return true;
    }

    /// <summary>
    /// A null list stays null and null entries stay null; every other variable is copied field by
    /// field.
    /// </summary>
    internal ScriptConfig Copy()
    {
        var config = new ScriptConfig();

        config.Variables = this.Variables?.Select(x => x?.Copy()).ToList();
          
        return config;
    }

    #endregion methods
}
