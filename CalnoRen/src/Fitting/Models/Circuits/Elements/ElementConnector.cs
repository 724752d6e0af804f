/*
 * A connector element that has no symbol and always reports ElementTypes.Connector. Its displayed
 * name joins a base name with a one-based index.
 */
using System;
using CalnoRen.Fitting;

namespace CalnoRen.Fitting.Models.Circuits.Elements
{
    public class ElementConnector : ElementBase
    {

        /// <summary>
        /// Leaves the parent group and the status to the base constructor.
        /// </summary>
        public ElementConnector() : base()
        {
            this.name = StringTable.Get(-932534922);
            this.symbol = string.Empty;
        }


        /// <summary>
        /// Unless forceConnected is true, the status is the parent's StatusConn cast to
        /// ElementStat. That means parent must be non-null.
        /// </summary>
        public ElementConnector(ISubGroup parent, bool forceConnected)
        {
            this.groupParent = parent;
            this.identifier = 0;

            if (!forceConnected)
            {
                this.ElementStatus = (ElementStat)this.groupParent.StatusConn;
            }
            else
            {
                this.ElementStatus = ElementStat.Connected;
            }

            this.name = StringTable.Get(-932534922);
            this.symbol = string.Empty;
        }

        public override string Name
        {
            get
            {
                // Adds 1 to identifier so the index starts at one. The constructor sets identifier
                // to 0, which shows as 1.
                String name = String.Format(StringTable.Get(-932534938), this.name, this.identifier + 1);
                return name;
            }
        }

        public override ElementTypes ElementType
        {
            get
            {
                return ElementTypes.Connector;
            }
        }


    }
}
