using System;

namespace CalnoRen.Units
{
    /// <summary>
    /// Represents the unit &lt;see cref="Phase"/&gt;, with characteristics of fixed unit types
    /// </summary>
    public partial class Phase : FixedUnit
    {
        /// <summary>
        /// Writes the unit to a <see cref="CalnoRen.DataFiles.JsonBag"/>.
        /// </summary>
        /// <returns></returns>
        public override DataFiles.JsonBag ToJsonBag()
        {
            var result = base.ToJsonBag();

            // Stores the runtime type name so the bag can be mapped back to this fixed unit class.
            result[nameof(Type)] = GetType().ToString();

            return result;
        }

        /// <summary>
        /// Creates a new instance of the unit that is identical to itself.
        /// </summary>
        /// <returns></returns>
        public override Unit Clone()
        {
            // The copy is made by a round trip through the bag, so it holds only what ToJsonBag
            // writes.
            return new Phase(ToJsonBag(), null);
        }
    }
}
