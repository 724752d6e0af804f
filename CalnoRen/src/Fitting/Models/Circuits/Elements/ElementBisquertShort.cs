/*
 * Defines the short Bisquert element. Both constructors set its name and symbol from resources,
 * and the parent constructor also attaches it to a sub-group as connected.
 */
using CalnoRen.Fitting.Models.Circuits.Elements;
using CalnoRen.Fitting.Models.Circuits.Elements.Properties;

namespace CalnoRen.Fitting.Models.Circuits.Elements
{
    public class ElementBisquertShort : ElementBase
    {
        /// <summary>
        /// Without a parent, the group link stays null and the status stays at the ElementStat
        /// default.
        /// </summary>
        public ElementBisquertShort() : base()
        {
            
            name = Resources.BisquertS;
            symbol = Resources.BisquertSSym;
        }

        public ElementBisquertShort(ISubGroup parent) : base()
        {
            groupParent = parent;
            ID = 0;
            ElementStatus = ElementStat.Connected;
            name = Resources.BisquertS;
            symbol = Resources.BisquertSSym;
        }

        public override ElementTypes ElementType
        {
            get { return ElementTypes.BisquertShort; }
        }
    }
}
