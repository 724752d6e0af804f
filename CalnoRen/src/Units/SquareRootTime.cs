using System;
using System.Diagnostics;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    /// <summary>
    /// A Unit Class with a sqrt(Time) base. i.e sqrt(s).
    /// </summary>
    public partial class SquareRootTime : Unit, IDerivedUnit
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Unit time = new Time();
        /// <summary>
        /// Create a new instance of this class.
        /// </summary>
        public SquareRootTime()
            : base("Sqrt(t)", "s", TypeID)
        {
            this.FormatString = "N2";
            //Add the, currently only available, prefix for this specitial derived unit
            Prefixes.Add(new Prefix(1, string.Empty));
            DefaultPrefix = Prefixes[0];  //Set the default prefix to the Identity prefix
        }


        public override JsonBag ToJsonBag()
        {
            // The key is the enum member name, so renaming Type changes the key written into saved
            // records.
            string key = SquareRootTimeKey.Type.ToString();
            var bag = base.ToJsonBag();
            // Stores the full type name, so renaming this class or its namespace changes the value
            // held in saved settings.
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
            // A fresh instance from the constructor carries only the default format and prefix,
            // not changes made to this one.
            Unit clone = new SquareRootTime();           
            return clone;
        }

        /// <summary>
        /// Each instance holds its own Time object as the unit this one derives from.
        /// </summary>
        public Unit OriginalUnit { get { return this.time; } }

        private enum SquareRootTimeKey
        {
            Type = 0,
        }
    }
}
