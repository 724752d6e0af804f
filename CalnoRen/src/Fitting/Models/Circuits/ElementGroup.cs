/*
 * Represents one circuit element of a chosen type as a group. The constructor records the type,
 * passes the group and its left, right and parent neighbours to ValidateBaseGroup, adds a single
 * element built by SetElement, and then loads that type's starting values and bounds through
 * SetControlDefaults. Clone rebuilds a matching group through the parameterless constructor,
 * giving the copy its own new element and the same values and bounds. NValues tells how many of
 * the ElementValue slots the chosen type uses.
 */
using CalnoRen;
using CalnoRen.Fitting;
using CalnoRen.Fitting.Models.Circuits.Elements;
using System.Diagnostics;

namespace CalnoRen.Fitting.Models.Circuits
{
    public class ElementGroup : SubGroup, ISubGroup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ElementTypes elementType;

        /// <summary>
        /// Counts how many of the ElementValue to ElementValue5 slots the type uses. It stays 0
        /// until SetControlDefaults or Clone sets it, and it can be 1, 2, 3 or 5.
        /// </summary>
        public int NValues = 0;

        /// <summary>
        /// Used by Clone. It skips validation, element creation and defaults, so the caller must
        /// set the type, the element and every value.
        /// </summary>
        protected ElementGroup()
        {
        }

        public ElementGroup(ElementTypes type, ISubGroup grpLeft, ISubGroup grpParent, ISubGroup grpRight)
        {
            this.ID = 0;
            // The type has to be set first, because both SetElement and SetControlDefaults choose
            // their case from it.
            this.ElementType = type;

            this.ValidateBaseGroup(this, grpLeft, grpRight, grpParent);

            // The element gets this group as its parent. SetElement returns null for any type it
            // has no case for.
            IElementBase elem = SetElement(type);
            this.elements.Add(elem);

            // Defaults come last, after the element has been added to the list.
            this.SetControlDefaults();
        }


        public override ElementTypes ElementType
        {
            get
            {
                return this.elementType;
            }
            protected set
            {
                this.elementType = value;
            }
        }

        public override GroupTypes GroupType
        {
            get
            {
                return GroupTypes.ElementGroup;
            }
        }

        /// <summary>
        /// NValues is reset to 1 first and only raised by the multi-parameter types. Types not
        /// listed keep whatever values they already had. For example, ConstantPhaseElement gets a
        /// first value of 0.001 within 1e-12 to 0.001 and a second value of 1.0 within 0 to 1,
        /// which gives NValues 2.
        /// </summary>
        protected void SetControlDefaults()
        {
            this.NValues = 1;
            switch (this.ElementType)
            {
                default:
                    break;
                case ElementTypes.Resistance:

                    this.ElementValue = 1000.0;
                    this.ElementValueMin = 1.0E-06;
                    this.ElementValueMax = 1.0E+12;
                    break;
                case ElementTypes.Capacitance:

                    this.ElementValue = 1.0E-08;
                    this.ElementValueMin = 1.0E-12;
                    this.ElementValueMax = 0.001;
                    break;
                case ElementTypes.Inductance:

                    this.ElementValue = 0.0001;
                    this.ElementValueMin = 1.0E-12;
                    this.ElementValueMax = 0.001;
                    break;
                case ElementTypes.WarburgComponent:

                    this.ElementValue = 1000.0;
                    this.ElementValueMin = 1.0E-06;
                    this.ElementValueMax = 1.0E+12;
                    break;
                case ElementTypes.ConstantPhaseElement:
                    this.ElementValue = 0.001;
                    this.ElementValueMin = 1.0E-12;
                    this.ElementValueMax = 0.001;
                    this.ElementValue2 = 1.0;
                    this.ElementValue2Min = 0.0;
                    this.ElementValue2Max = 1.0;
                    this.NValues = 2;
                    break;
                // WarburgOpen and WarburgShort get identical defaults: three values, with the
                // third starting at 0.5 within 0 to 1.
                case ElementTypes.WarburgOpen:
                    this.ElementValue = 1000.0;
                    this.ElementValueMin = 1.0E-06;
                    this.ElementValueMax = 1.0E+12;
                    this.ElementValue2 = 1.0;
                    this.ElementValue2Min = 1.0E-12;
                    this.ElementValue2Max = 1000000.0;
                    this.ElementValue3 = 0.5;
                    this.ElementValue3Min = 0.0;
                    this.ElementValue3Max = 1.0;
                    this.NValues = 3;
                    break;
                case ElementTypes.WarburgShort:
                    this.ElementValue = 1000.0;
                    this.ElementValueMin = 1.0E-06;
                    this.ElementValueMax = 1.0E+12;
                    this.ElementValue2 = 1.0;
                    this.ElementValue2Min = 1.0E-12;
                    this.ElementValue2Max = 1000000.0;
                    this.ElementValue3 = 0.5;
                    this.ElementValue3Min = 0.0;
                    this.ElementValue3Max = 1.0;
                    this.NValues = 3;
                    break;
                case ElementTypes.Gerischer:
                    this.ElementValue = 1000.0;
                    this.ElementValueMin = 1.0E-06;
                    this.ElementValueMax = 1.0E+12;
                    this.ElementValue2 = 1.0;
                    this.ElementValue2Min = 1.0E-12;
                    this.ElementValue2Max = 1000000.0;
                    this.NValues = 2;
                    break;
                // Both Bisquert types share one block that fills all five slots, so NValues is 5.
                case ElementTypes.BisquertShort:
                case ElementTypes.BisquertOpen:
                    this.ElementValue = 100.0;
                    this.ElementValueMin = 1.0E-06;
                    this.ElementValueMax = 1.0E+12;
                    this.ElementValue2 = 10000.0;
                    this.ElementValue2Min = 1.0E-06;
                    this.ElementValue2Max = 1.0E+12;
                    this.ElementValue3 = 0.001;
                    this.ElementValue3Min = 1.0E-12;
                    this.ElementValue3Max = 0.001;
                    this.ElementValue4 = 1.0;
                    this.ElementValue4Min = 0.0;
                    this.ElementValue4Max = 1.0;
                    this.ElementValue5 = 1.0;
                    this.ElementValue5Min = 0.0;
                    this.ElementValue5Max = 1.0E+12;
                    this.NValues = 5;
                    break;
            }
        }

        /// <summary>
        /// Maps each handled type to its element class, passing this group as parent.
        /// ElementTypes.Connector and any other type without a case fall to default and return
        /// null. The method is virtual, so a derived group can replace the mapping.
        /// </summary>
        protected virtual IElementBase SetElement(ElementTypes type)
        {
            IElementBase elem;
            switch (type)
            {
                default:
                    elem = null;
                    break;
                case ElementTypes.Resistance:
                    elem = new ElementResistance(this);
                    break;
                case ElementTypes.Capacitance:
                    elem = new ElementCapacitance(this);
                    break;
                case ElementTypes.Inductance:
                    elem = new ElementInductance(this);
                    break;
                case ElementTypes.WarburgComponent:
                    elem = new ElementWarburg(this);
                    break;
                case ElementTypes.ConstantPhaseElement:
                    elem = new ElementCPE(this);
                    break;
                case ElementTypes.WarburgOpen:
                    elem = new ElementWarburgOpen(this);
                    break;
                case ElementTypes.WarburgShort:
                    elem = new ElementWarburgShort(this);
                    break;
                case ElementTypes.Gerischer:
                    elem = new ElementGerischer(this);
                    break;
                case ElementTypes.BisquertShort:
                    elem = new ElementBisquertShort(this);
                    break;
                case ElementTypes.BisquertOpen:
                    elem = new ElementBisquertOpen(this);
                    break;
            }

            return elem;
        }

        /// <summary>
        /// The copy's element is created new by SetElement, so it is never shared with this group's
        /// elements list. All five values and bounds are copied whatever NValues is. Neither
        /// ValidateBaseGroup nor SetControlDefaults runs, so the copied numbers are what the clone
        /// keeps.
        /// </summary>
        public override ISubGroup Clone()
        {
            ElementGroup elementGroup = new ElementGroup();

            elementGroup.NValues = this.NValues;
            elementGroup.ElementType = this.ElementType;

            // This works only because the clone's ElementType was assigned on the line above.
            elementGroup.elements.Add(elementGroup.SetElement(this.ElementType));

            elementGroup.ElementValue = this.ElementValue;
            elementGroup.ElementValue2 = this.ElementValue2;
            elementGroup.ElementValue3 = this.ElementValue3;
            elementGroup.ElementValue4 = this.ElementValue4;
            elementGroup.ElementValue5 = this.ElementValue5;

            elementGroup.ElementValueMin = this.ElementValueMin;
            elementGroup.ElementValue2Min = this.ElementValue2Min;
            elementGroup.ElementValue3Min = this.ElementValue3Min;
            elementGroup.ElementValue4Min = this.ElementValue4Min;
            elementGroup.ElementValue5Min = this.ElementValue5Min;

            elementGroup.ElementValueMax = this.ElementValueMax;
            elementGroup.ElementValue2Max = this.ElementValue2Max;
            elementGroup.ElementValue3Max = this.ElementValue3Max;
            elementGroup.ElementValue4Max = this.ElementValue4Max;
            elementGroup.ElementValue5Max = this.ElementValue5Max;

            // The group is returned through the ISubGroup interface that Clone overrides.
            ISubGroup subGroup = elementGroup;

            return subGroup;
        }
    }
}
