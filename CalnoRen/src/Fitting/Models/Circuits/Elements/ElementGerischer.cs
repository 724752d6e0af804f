/*
 * Defines the Gerischer element. Its name and symbol come from resources, and the parent
 * constructor also sets the owning sub-group and the Connected status.
 */
using CalnoRen.Fitting.Models.Circuits.Elements;
using CalnoRen.Fitting.Models.Circuits.Elements.Properties;

namespace CalnoRen.Fitting.Models.Circuits.Elements
{
    public class ElementGerischer : ElementBase
    {
        /// <summary>
        /// Sets text only; the parent link and the status are left at their defaults.
        /// </summary>
        public ElementGerischer() : base()
        {
            name = Resources.Gerischer;
            symbol = Resources.GerischerSym;
        }

        public ElementGerischer(ISubGroup parent) : base()
        {
            groupParent = parent;
            ID = 0;
            ElementStatus = ElementStat.Connected;
            name = Resources.Gerischer;
            symbol = Resources.GerischerSym;
        }

        public override ElementTypes ElementType
        {
            get { return ElementTypes.Gerischer; }
        }
    }
}
