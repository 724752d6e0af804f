/*
 * Models a connector sub-group in a circuit tree. Each constructor that builds state adds one
 * ElementConnector to the group's element list. StatusConn keeps the group's connection status and
 * pushes each change onto the last element of that list. The linked constructor numbers the group
 * one past its left neighbour and hands the three links to ValidateBaseGroup.
 */
using System.Linq;

namespace CalnoRen.Fitting.Models.Circuits
{
    public class ConnectorGroup : SubGroup, ISubGroup
    {
        private StatConn statusConn;

        public ConnectorGroup(bool fromChild = false) :base()
        {
            // With fromChild true the whole body is skipped, so ID, status, GroupRight and
            // elements stay as base() left them and no connector is added.
            if (!fromChild)
            {
                ID = 0;
                this.statusConn = StatConn.Unconnected;
                this.GroupRight = null;

                Elements.IElementBase connector = new Elements.ElementConnector(this, false);
                elements.Add(connector);
            }
        }

        public ConnectorGroup(ISubGroup grpLeft, ISubGroup grpRight, ISubGroup grpParent) : base()
        {
            // The ID counts on from the left neighbour, e.g. a left group with ID 3 gives this
            // group ID 4.
            ID = grpLeft.ID + 1;
            ValidateBaseGroup(this, grpLeft, grpRight, grpParent);
            //and add a connector to this.
            Elements.IElementBase connector = new Elements.ElementConnector(this, false);
            elements.Add(connector);
        }

        public override StatConn StatusConn
        {
            get { return statusConn; }
            set {
                // On an empty list, or when the value is unchanged, only the field is written and
                // no element is touched.
                if (statusConn != value && elements.Count > 0)
                {
                    // The last element in the list takes the value through a numeric cast, so each
                    // StatConn value must have a matching ElementStat number.
                    elements.Last().ElementStatus = (Elements.ElementStat)value;
                    statusConn = value; 
                }
                statusConn = value; 
            }
        }

        public override GroupTypes GroupType { get { return GroupTypes.ConnectorGroup; } }

        public override ISubGroup Clone()
        {
            ISubGroup grp = new ConnectorGroup(false);
            return grp;
        }
    }
}
