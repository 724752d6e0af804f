/*
 * Defines the constant phase element. Its name and symbol come from resources; the parent
 * constructor also records the owning sub-group and sets the status to Connected.
 */
using CalnoRen.Fitting.Models.Circuits.Elements;
using CalnoRen.Fitting.Models.Circuits.Elements.Properties;
namespace CalnoRen.Fitting.Models.Circuits.Elements
{
    public class ElementCPE : ElementBase
    {
        /// <summary>
        /// Only the text is set here; the parent remains null and the status keeps its default.
        /// </summary>
        public ElementCPE() : base() 
        {
            name = Resources.CPE;
            symbol = Resources.CPESym;
        }

        public ElementCPE(ISubGroup parent) :base()
        {
            groupParent = parent;
            ID = 0;
            ElementStatus = ElementStat.Connected;
            name = Resources.CPE;
            symbol = Resources.CPESym;
        }

        public override ElementTypes ElementType
        {
            get { return ElementTypes.ConstantPhaseElement; }
        }
    }
}
