using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    /// <summary>
    /// SI hertz units for frequency.
    /// </summary>
    public partial class Hertz : SIPrefixUnit
    {
        /// <summary>
        /// Returns the string representation of the value including the unit.
        /// </summary>
        public override string Format(double f)
        {
            if (f < 0.1)
            {
                return string.Format("{0} µHz", f * 1e6);
            }
            // Decimals drop as magnitude grows, keeping about four significant digits: 0.5 gives
            // "0.500 Hz", 5 gives "5.00 Hz", 50 gives "50.0 Hz".
            if (f < 1)
            {
                return string.Format("{0:F3} Hz", f);
            }
            if (f < 10)
            {
                return string.Format("{0:F2} Hz", f);
            }
            if (f < 100)
            {
                return string.Format("{0:F1} Hz", f);
            }
            if (f < 1000)
            {
                // F0 rounds, so 999.6 gives "1000 Hz". The decimal separator follows the current
                // culture.
                return string.Format("{0:F0} Hz", f);
            }

            return string.Format("{0} kHz", f / 1000);
        }

        /// <summary>
        /// Returns the string representation of the value including the unit and no prefix.
        /// </summary>
        public string FormatNoPrefix(double value)
        {
            // Thresholds use the magnitude, so negative values format like positive ones. For
            // example, 1234.56 gives "1234.6 Hz".
            if (Math.Abs(value) >= 1000)
            {
                return string.Format("{0:F1} Hz", value);
            }
            // Small values get three decimals: 0.005 gives "0.005 Hz", while 0.5 gives "0.50 Hz".
            if (Math.Abs(value) < 0.01)
            {
                return string.Format("{0:F3} Hz", value);
            }
            return string.Format("{0:F2} Hz", value);
        }

        private enum HertzUnitKey
        {
            Type
        }

        /// <summary>
        /// Converts the current Hertz instance into a json object.
        /// </summary>
        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            // Stores the runtime type's full name under the key "Type".
            bag[Enum.GetName(typeof(HertzUnitKey), HertzUnitKey.Type)] = this.GetType().ToString();
            return bag;
        }

        /// <summary>
        /// Create a clone of this unit.
        /// </summary>
        public override Unit Clone()
        {
            // Clones by a JSON round trip with a null core version, so only serialized state is
            // copied.
            Unit u = new Hertz(this.ToJsonBag(), null);
            return u;
        }
    }

}
