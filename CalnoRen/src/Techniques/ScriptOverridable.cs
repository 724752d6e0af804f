/*
 * Attribute marking a technique property that scripts may override, carrying the script name, a
 * display name and a unit. The two-argument constructor reuses the script name as the display
 * name.
 */
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace CalnoRen.Techniques
{
    public class ScriptOverridable : Attribute
    {
        public ScriptOverridable(string propertyname, string unit)
        {
            this.PropertyName = propertyname;
            this.FriendlyName = propertyname;
            this.Unit = unit;
        }
        public ScriptOverridable(string properyname, string friendlyname, string unit)
        {
            this.PropertyName = properyname;
            this.FriendlyName = friendlyname;
            this.Unit = unit;
        }

        public string PropertyName { get; set; }
        public string FriendlyName { get; set; }
        public string Unit { get; set; }
    }
}
