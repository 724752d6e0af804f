/*
 * Defines the inductance element. Both constructors take its name and symbol from resources; the
 * constructor with a parent also binds it to that sub-group as connected.
 */
using CalnoRen.Fitting.Models.Circuits.Elements;
using CalnoRen.Fitting.Models.Circuits.Elements.Properties;
namespace CalnoRen.Fitting.Models.Circuits.Elements
{
    public class ElementInductance : ElementBase
    {
        /// <summary>
        /// No parent is stored here, so GroupParent returns null until it is set.
        /// </summary>
        public ElementInductance() : base() 
        {
            name = Resources.Inductance;
            symbol = Resources.InductanceSym;
        }

        public ElementInductance(ISubGroup parent) : base()
        {
            groupParent = parent;
            ID = 0;
            ElementStatus = ElementStat.Connected;
            name = Resources.Inductance;
            symbol = Resources.InductanceSym;
        }

        public override ElementTypes ElementType
        {
            get { return ElementTypes.Inductance; }
        }
    }
}
