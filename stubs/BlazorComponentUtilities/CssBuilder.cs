// Stands in for BlazorComponentUtilities.CssBuilder (package not served): joins CSS class names,
// each added only when its condition holds.
using System.Collections.Generic;

namespace BlazorComponentUtilities
{
    public class CssBuilder
    {
        private readonly List<string> _classes = new List<string>();

        public CssBuilder AddClass(string value) => AddClass(value, true);

        public CssBuilder AddClass(string value, bool when)
        {
            if (when && !string.IsNullOrWhiteSpace(value))
            {
                _classes.Add(value.Trim());
            }
            return this;
        }

        public string Build() => string.Join(" ", _classes);

        public override string ToString() => Build();
    }
}
