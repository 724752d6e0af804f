/*
 * Defines the short Warburg element. Both constructors read its name and symbol from resources,
 * and the parent constructor also attaches it to a sub-group as Connected.
 */
using CalnoRen.Fitting.Models.Circuits.Elements;
using CalnoRen.Fitting.Models.Circuits.Elements.Properties;
namespace CalnoRen.Fitting.Models.Circuits.Elements
{
    public class ElementWarburgShort : ElementBase
    {
        /// <summary>
        /// No sub-group is linked here, and ElementStatus keeps the default ElementStat value.
        /// </summary>
        public ElementWarburgShort() : base()
        {
            
            name = Resources.WarburgS;
            symbol = Resources.WarburgSSym;
        }

        public ElementWarburgShort(ISubGroup parent) : base()
        {
            groupParent = parent;
            ID = 0;
            ElementStatus = ElementStat.Connected;
            name = Resources.WarburgS;
            symbol = Resources.WarburgSSym;
        }

        public override ElementTypes ElementType
        {
            get { return ElementTypes.WarburgShort; }
        }
    }
}
