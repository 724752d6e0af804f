using CalnoRen.Fitting.Models.Circuits;
using CalnoRen.Fitting.Models.Circuits.Elements;
using System;

namespace CalnoRen.Fitting
{
    /// <summary>
    /// <see cref="Parameter"/> instance holds the information for fitting parameter for circuit models.
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Circuit element group <see cref="ElementGroup"/>
        /// </summary>
        protected ElementGroup Grp;

        /// <summary>
        /// Create of new instance of the <see cref="Parameter"/>.
        /// </summary>
        /// <param name="_grp">element group</param>
        public Parameter(ElementGroup _grp)
        {
            // The group must hold at least one element, and the first one supplies the name and
            // symbol. ParameterNumber stays 0, so this constructor addresses ElementValue.
            Grp = _grp;
            Type = Grp.ElementType;
            // The displayed number is the element ID plus one, so ID 0 shows as 1.
            Name = string.Format("{0} {1}", Grp.Elements[0].Name, Grp.Elements[0].ID + 1);
            Symbol = string.Format("{0} {1}", Grp.Elements[0].Symbol, Grp.Elements[0].ID + 1);
        }

        /// <summary>
        /// Create of new instance of the <see cref="Parameter"/>.
        /// </summary>
        /// <param name="_grp">element group</param>
        /// <param name="_npar">parameter number</param>
        public Parameter(ElementGroup _grp, int _npar)
        {
            Grp = _grp;
            ParameterNumber = _npar;
            Type = Grp.ElementType;
            Name = string.Format("{0} {1}", Grp.Elements[0].Name, Grp.Elements[0].ID + 1);
            Symbol = string.Format("{0} {1}", Grp.Elements[0].Symbol, Grp.Elements[0].ID + 1);
            // The second parameter of a constant phase element gets its own symbol: for ID 2 it
            // reads Q3.
            if (ParameterNumber == 1)
            {
                if (Grp.ElementType == ElementTypes.ConstantPhaseElement)
                    Symbol = string.Format("Q{0}", Grp.Elements[0].ID + 1);
            }
        }

        /// <summary>
        /// Number of parameter. It's zero for most circuits, 0 and 1 for CPE and Warburg.
        /// </summary>
        public int ParameterNumber { get; protected set; }

        /// <summary>
        /// <see cref="ElementTypes"/> of this element.
        /// </summary>
        public ElementTypes Type { get; protected set; }

        /// <summary>
        /// Get/set value for element.
        /// </summary>
        public double Value 
        { 
            get 
            {
                // ParameterNumber 0 to 3 select ElementValue to ElementValue4. Every other number,
                // negative ones included, selects ElementValue5.
                if(ParameterNumber == 0)
                    return Grp.ElementValue;
                else if (ParameterNumber == 1)
                    return Grp.ElementValue2;
                else if (ParameterNumber == 2)
                    return Grp.ElementValue3;
                else if (ParameterNumber == 3)
                    return Grp.ElementValue4;
                else
                    return Grp.ElementValue5;
            } 
            set 
            {
                // Uses the same number-to-field mapping as the getter.
                if (ParameterNumber == 0)
                    Grp.ElementValue = value;
                else if (ParameterNumber == 1)
                    Grp.ElementValue2 = value;
                else if (ParameterNumber == 2)
                    Grp.ElementValue3 = value;
                else if (ParameterNumber == 3)
                    Grp.ElementValue4 = value;
                else
                    Grp.ElementValue5 = value;
            } 
        }

        /// <summary>
        /// Get/set minimum value for element.
        /// </summary>
        public double MinValue
        {
            get
            {
                // Uses the same mapping as Value, applied to the lower limits.
                if (ParameterNumber == 0)
                    return Grp.ElementValueMin;
                else if (ParameterNumber == 1)
                    return Grp.ElementValue2Min;
                else if (ParameterNumber == 2)
                    return Grp.ElementValue3Min;
                else if (ParameterNumber == 3)
                    return Grp.ElementValue4Min;
                else
                    return Grp.ElementValue5Min;
            }
            set
            {
                if (ParameterNumber == 0)
                    Grp.ElementValueMin = value;
                else if (ParameterNumber == 1)
                    Grp.ElementValue2Min = value;
                else if (ParameterNumber == 2)
                    Grp.ElementValue3Min = value;
                else if (ParameterNumber == 3)
                    Grp.ElementValue4Min = value;
                else
                    Grp.ElementValue5Min = value;
            }
        }

        /// <summary>
        /// Get/set maximum value for element.
        /// </summary>
        public double MaxValue
        {
            get
            {
                // Uses the same mapping as Value, applied to the upper limits.
                if (ParameterNumber == 0)
                    return Grp.ElementValueMax;
                else if (ParameterNumber == 1)
                    return Grp.ElementValue2Max;
                else if (ParameterNumber == 2)
                    return Grp.ElementValue3Max;
                else if (ParameterNumber == 3)
                    return Grp.ElementValue4Max;
                else
                    return Grp.ElementValue5Max;
            }
            set
            {
                if (ParameterNumber == 0)
                    Grp.ElementValueMax = value;
                else if (ParameterNumber == 1)
                    Grp.ElementValue2Max = value;
                else if (ParameterNumber == 2)
                    Grp.ElementValue3Max = value;
                else if (ParameterNumber == 3)
                    Grp.ElementValue4Max = value;
                else
                    Grp.ElementValue5Max = value;
            }
        }

        /// <summary>
        /// Flag indicated that <see cref="Parameter"/> is fixed during fitting.
        /// </summary>
        public bool Fixed;

        /// <summary>
        /// Name of parameter to display in fit options.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Symbol of this parameter.
        /// </summary>
        public string Symbol { get; protected set; }
    }
}
