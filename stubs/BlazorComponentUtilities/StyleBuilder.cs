// Stands in for BlazorComponentUtilities.StyleBuilder (package not served): builds an inline style
// "prop:value;" list, each declaration added only when its condition holds.
using System.Text;

namespace BlazorComponentUtilities
{
    public class StyleBuilder
    {
        private readonly StringBuilder _styles = new StringBuilder();

        public StyleBuilder AddStyle(string prop, string value) => AddStyle(prop, value, true);

        public StyleBuilder AddStyle(string prop, string value, bool when)
        {
            if (when)
            {
                _styles.Append(prop).Append(':').Append(value).Append(';');
            }
            return this;
        }

        public string Build() => _styles.ToString();

        public override string ToString() => Build();
    }
}
