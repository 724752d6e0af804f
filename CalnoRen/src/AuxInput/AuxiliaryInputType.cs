using System;
using System.Globalization;
using CalnoRen.Units;

namespace CalnoRen.AuxInput
{
    /// <summary>
    /// Defines an Auxiliary Input channel
    /// </summary>
    public partial class AuxiliaryInputType
    {
        private string _name;
        private string _description;
        /// <summary>
        /// When true the name, description and values are defined and unchangable by the user
        /// </summary>
        public bool IsReadOnly;
        /// <summary>
        /// Unit of this Auxiliary Input channel
        /// </summary>
        public Unit Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
        private Unit _unit;
        /// <summary>
        /// Slope to convert ADC value to Unit value
        /// </summary>
        public float Slope
        {
            get { return _slope; }
            set { _slope = value; }
        }
        private float _slope;
        /// <summary>
        /// Offset to convert ADC value to Unit value
        /// </summary>
        public float Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }
        private float _offset;
        /// <summary>
        /// Name of this Auxiliary Input channel
        /// </summary>
        public string Name
        {
            get { return _name; }
            // '|' is the field separator in Serialize, so it is replaced to keep the text
            // parseable; a null value throws.
            set { _name = value.Replace('|', '-'); }
        }
        /// <summary>
        /// Description of this Auxiliary Input channel
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value.Replace('|', '-'); }
        }

        /// <summary>
        /// Constructs a new Auxiliary Input Type.
        /// </summary>
        /// <summary>Empty instance, filled by <see cref="ParseString"/>.</summary>
        private AuxiliaryInputType()
        {
        }

        public AuxiliaryInputType(bool isReadOnly, string name, string description, 
            float offset, float slope, Unit unit)
        {
            IsReadOnly = isReadOnly;
            Name = name;
            Description = description;
            Offset = offset;
            Slope = slope;
            Unit = unit;
        }

        /// <summary>
        /// Converts an analog inptu value to an Auxiliary Input value
        /// </summary>
        /// <param name="analogInput">analog input, conversion will result in a value in Unit</param>
        public float ConvertAuxValue(float analogInput)
        {
            // Linear scaling, e.g. slope 0.5 and offset 2 turn an input of 100 into 52.
            return (analogInput * Slope) + Offset;
        }

        /// <summary>
        /// Serializes this Auxiliary Input Type.
        /// </summary>
        public string Serialize()
        {
            // Fields are written in the order Deserialize reads them; numbers use the invariant
            // culture so the text loads the same on any machine.
            return string.Format(CultureInfo.InvariantCulture,
                 "{0}|{1}|{2}|{3}|{4}|{5}",
                 IsReadOnly, 
                 _name,
                 _description,
                 Offset,
                 Slope,
                 Unit.Serialize());
        }

        /// <summary>
        /// Returns the string representations of the value in this Unit set. 
        /// </summary>
        public string ToString(double value)
        {
            // Unlike Serialize, the value is formatted with the current culture.
            return string.Format("{0}: {1} {2}", Unit.Abbreviation, value, Unit.Symbol);
        }

        /// <summary>
        /// Returns the Name of this Auxiliary Input Type
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Sets this instance to the values in serializedAuxiliaryInputType
        /// </summary>
        public void ParseString(string serializedAuxiliaryInputType)
        {
            // Overwrites every field, IsReadOnly included.
            AuxiliaryInputType ait = Deserialize(serializedAuxiliaryInputType);
            Name = ait.Name;
            Description = ait.Description;
            Offset = ait.Offset;
            Slope = ait.Slope;
            Unit = ait.Unit;
            IsReadOnly = ait.IsReadOnly;
        }

        /// <summary>
        /// Parses a serialized Auxiliary Input Type.
        /// </summary>
        public static AuxiliaryInputType Deserialize(string serializedAuxiliaryInputType)
        {
            int index;
            string[] parts = serializedAuxiliaryInputType.Split('|');
            // Defaults for missing fields are read-only, offset 0 and slope 1, which leaves raw
            // input unchanged.
            bool isReadOnly = true;
            string name = String.Empty;
            string desc = String.Empty;
            float offset = 0;
            float slope = 1;
            string unitName = String.Empty;
            string unitSymbol = String.Empty;
            string unitedSymbols = String.Empty;
            
            index = 0;
            // A field that fails to parse yields false here and 0 for offset or slope, not the
            // defaults above.
            if (parts.Length > index) bool.TryParse(parts[index++],out isReadOnly);
            if (parts.Length > index) name = parts[index++];
            if (parts.Length > index) desc = parts[index++];
            if (parts.Length > index)
            {
                float.TryParse(parts[index++], NumberStyles.Float, CultureInfo.InvariantCulture, out offset);
            }
            if (parts.Length > index)
            {
                float.TryParse(parts[index++], NumberStyles.Float, CultureInfo.InvariantCulture, out slope);
            }
            // The last three fields rebuild the unit as a FixedUnit; fields beyond them are
            // ignored.
            if (parts.Length > index) unitName = parts[index++];
            if (parts.Length > index) unitSymbol = parts[index++];
            if (parts.Length > index) unitedSymbols = parts[index];

            return new AuxiliaryInputType(isReadOnly, name, desc, offset, slope, new FixedUnit(unitName, unitSymbol, unitedSymbols));
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        public override bool Equals(object obj)
        {
            AuxiliaryInputType a = obj as AuxiliaryInputType;
            // Equality and hash use only Name, compared case-sensitively, so channels with equal
            // names but different scaling compare equal.
            return (a != null) ? a.Name.Equals(Name) : false;
        }


        /// <summary>
        /// Serves as hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// Clones this object
        /// </summary>
        public AuxiliaryInputType Clone()
        {
            // Copies through the text form, so the clone gets a new FixedUnit rather than the
            // original Unit instance.
            AuxiliaryInputType clone = new AuxiliaryInputType();
            clone.ParseString(this.Serialize());
            return clone;
        }
    }
}
