/*
 * Formats values for a custom SI-prefix unit in one of three styles chosen by magnitude, and
 * serializes and clones through JSON like the other units.
 */
using CalnoRen.DataFiles;
using System;

namespace CalnoRen.Units
{
    public partial class CustomSIUnit : SIPrefixUnit
    {
        public override string Format(double value)
        {
            string res;
            // Example: 12345 prints in exponential form, such as 1.234500E+004. Exactly 1000 falls
            // through to the last branch and prints "1000". Zero takes the G4 branch and prints
            // "0".
            if (Math.Abs(value) > 1000) res = string.Format("{0:E}", value);
            else if (Math.Abs(value) < 0.01) res = String.Format("{0:G4}", value);
            else res = String.Format("{0:0.####}", value);
            return res;
        }

        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            bag[CustomSIUnitKey.Type.ToString()] = GetType().ToString();
            return bag;
        }

        private enum CustomSIUnitKey
        {
            Type
        }

        public override Unit Clone()
        {
            return new CustomSIUnit(ToJsonBag(), null);
        }
    }
}
