using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    /// <summary>
    /// Time Class.
    /// </summary>
    public partial class Time : Unit
    {
        /// <summary>
        /// Create a new instance of Time.
        /// </summary>
        public Time()
            : base("Time", "s", TypeID)
        {
            FormatString = "N2";
            //Add the, currently only available, prefix for this unit.
            Prefixes.Add(new Prefix(1, string.Empty));
            // Must follow the Add, because Prefixes[0] exists only after it.
            DefaultPrefix = Prefixes[0];  //Set the default prefix to the Identity prefix
        }


        public override JsonBag ToJsonBag()
        {
            // The key is the enum member name, and the value below is the full type name. Renaming
            // either changes what saved records contain.
            string key = TimeKey.Type.ToString();
            var bag = base.ToJsonBag();
            bag[key] = GetType().ToString();
            return bag;
        }

        public override string Format(double f)
        {
            string sign = (f < 1) ? "0.00#" : (f < 10) ? "0.0##" : (f < 100) ? "0.##" : "0";
            return f.ToString(sign);
        }

        public override Unit Clone()
        {
            // A fresh instance from the constructor keeps only the default format and prefix.
            Unit clone = new Time();
            return clone;
        }

        private enum TimeKey
        {
            Type = 0,
        }
    }
}
