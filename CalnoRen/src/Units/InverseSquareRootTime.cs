using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    /// <summary>
    /// A specific implementation of Unit to represent Inverse Square Root Time.
    /// </summary>
    public class InverseSquareRootTime : Unit, IDerivedUnit
    {
        /// <summary>
        /// Creates a default instance of InverseSquareRootTime.
        /// </summary>
        public InverseSquareRootTime() : base("s<sup>-1/2</sup>", "Time", "t")
        {
            FormatString = "F1";
            // Only one unscaled prefix exists, so the default prefix never changes a value's
            // magnitude.
            Prefixes.Add(new Prefix(1, ""));
            DefaultPrefix = Prefixes[0];
        }

        /// <summary>
        /// Converts an instance of InverseSquareRootTime to an equivalent JsonBag.
        /// </summary>
        /// <returns></returns>
        public override DataFiles.JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            // Overwrites the type entry written by the base with the runtime type name.
            bag[BagTypeKey.Type.ToString()] = GetType().ToString();
            return bag;
        }

        /// <summary>
        /// Returns InverseSquareRootTime as a string.
        /// </summary>
        /// <param name="f">The 1/sqrt(t) to represent as a string.</param>
        /// <returns>A string representing the 1/sqrt(t) argument</returns>
        public override string Format(double f)
        {
            // Decimal places shrink as magnitude grows, keeping about five significant digits: 0.5
            // gives "0.5000", 5 gives "5.000", 50 gives "50.00" and 500 gives "500.0". Negative
            // values always take this first branch.
            if (f < 1.0)
                return string.Format("{0:F4}", f);
            else if (f < 10.0)
                return string.Format("{0:F3}", f);
            else if (f < 100.0)
                return string.Format("{0:F2}", f);
            else
                return string.Format("{0:F1}", f);

        }

        /// <summary>
        /// Performs a deep copy of an InverseSquareRootTime Unit.
        /// </summary>
        /// <returns>An InverseSquareRootTime Unit that is a deep copy of the instance that cloned it.</returns>
        public override Unit Clone()
        {
            // Rebuilt from constructor defaults; no state is read from this instance.
            Unit u = new InverseSquareRootTime();
            return u;
        }

        /// <summary>
        /// Gets the underlying units if this is a derived unit.
        /// </summary>
        public Unit OriginalUnit
        {
            get
            {
                return originalUnit;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Unit originalUnit = new Time();

        private enum BagTypeKey : int
        {
            Type = 0,
        }
    }
}
