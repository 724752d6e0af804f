/*
 * Formats resistance values for display and serializes the unit, and Clone rebuilds it from its
 * own JsonBag.
 */
using CalnoRen.DataFiles;

using System;

namespace CalnoRen.Units
{
    public partial class Ohm : SIPrefixUnit
    {
        /// <summary>
        /// Magnitudes above 1000 or below 0.01, zero included, use exponent form with up to three
        /// decimals, so 25000 gives 2.5e4 and 0.005 gives 5e-3. Exactly 1000, exactly 0.01 and
        /// values between use plain form, such as 12.5.
        /// </summary>
        public override string Format(double value)
        {
            if (Math.Abs(value) > 1000)
            {
                return string.Format("{0:0.###e0}", value);
            }
            else if (Math.Abs(value) < 0.01)
            {
                return string.Format("{0:0.###e0}", value);
            }
            else
            {
                return string.Format("{0:0.###}", value);
            }
        }

        private enum OhmKey
        {
            Type
        }

        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            bag[OhmKey.Type.ToString()] = GetType().ToString();
            return bag;
        }

        public override Unit Clone()
        {
            return new Ohm(ToJsonBag(), null);
        }
    }
}
