using System;
using CalnoRen.DataFiles;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace CalnoRen.Units
{
    /// <summary>
    /// Represents a specialized version of the Unit class that converts currents to their log10()
    /// equivalents with 0 represented by minimumvalue/1000. 
    /// </summary>
    /// <remarks>This specialized unit class is used by the FromJsonBag method to cover backwards compatibiltiy
    /// cases. It is not really a unit, but returns a Unit type.</remarks>
    public class Log10Current : AdjustedSIPrefixUnit, IDerivedUnit
    {

        /// <summary>
        /// Creates a instance of Log10Current from an existing Unit and the minimum current range value.
        /// </summary>
        /// <param name="originalUnit">The unit to adjust()</param>
        /// <param name="minimumCurrentRange">The minimum current range covered.</param>
        public Log10Current(Unit originalUnit, float minimumCurrentRange) : base(originalUnit.Symbol, originalUnit.Quantity, originalUnit.Abbreviation)
        {
            this.originalUnit = originalUnit;
            this.minimumCurrentRange = minimumCurrentRange;
            // Both constructors set this, so every instance is flagged logarithmic.
            IsLogarithmic = true;
        }


        public Log10Current(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
            // Reads the keys written by ToJsonBag; renaming either key stops saved bags from
            // restoring.
            this.originalUnit = Unit.FromJsonBag(bag.GetValue<JsonBag>(ChannelRangeKind.OUnit.ToString()), coreVersion);
            this.minimumCurrentRange = bag.GetValue<float>(ChannelRangeKind.MinCRange.ToString());
            IsLogarithmic = true;
        }

        /// <summary>
        /// Asynchronously reads a JSON encoded Log10Current from a JsonReader.
        /// </summary>
        /// <param name="jr">JsonReader to read from.</param>
        /// <returns></returns>
        public static async Task<Log10Current> Log10CurrentFromJson(JsonReader jr)
        {
            (Unit unit, float minc) result = (null, 0);
            // Properties may arrive in any order and unknown keys are ignored. A missing OUnit
            // leaves the unit null, so the constructor throws when it reads Symbol. A missing
            // MinCRange leaves the range at zero.
            await JsonReaderExtensions.ReadEnumPropertiesAsync<ChannelRangeKind>(jr, async (key) =>
            {
                switch (key)
                {
                    case ChannelRangeKind.OUnit:
                        result.unit = await Unit.FromJsonBagAsync(jr).ConfigureAwait(false);
                        break;
                    case ChannelRangeKind.MinCRange:
                        result.minc = await JsonReaderExtensions.ReadSingleAsync(jr).ConfigureAwait(false);
                        break;
                }
            },
            true).ConfigureAwait(false);

            return new Log10Current(result.unit, result.minc);
        }

        /// <summary>
        /// Converts a float value from the original unit to its equivalent in the Log10Current unit.
        /// </summary>
        /// <param name="originalvalue">A raw floating point value.</param>
        /// <returns>It always converts to log10 values.</returns>
        public override float ConvertValue(float originalvalue)
        {
            float v = Math.Abs(originalvalue);

            // Magnitudes below a thousandth of the smallest range are raised to that floor so a
            // zero current maps to a finite value. With a range of 1e-9, zero becomes 1e-12 and
            // converts to -12.
            if (Math.Abs(originalvalue) < 0.001f * minimumCurrentRange)
            {
                v = 0.001f * minimumCurrentRange;
            }

            return (float)Math.Log10(v);
        }

        /// <summary>
        /// Converts an instance of Log10Current to an equivalent JsonBag.
        /// </summary>
        /// <returns></returns>
        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();

            // Replaces the base type entry with the runtime type name and nests the original unit
            // as its own bag.
            bag[ChannelRangeKind.Type.ToString()] = GetType().ToString();
            bag[ChannelRangeKind.OUnit.ToString()] = this.originalUnit.ToJsonBag();
            bag[ChannelRangeKind.MinCRange.ToString()] = minimumCurrentRange;

            return bag;
        }

        /// <summary>
        /// Gets a string representing the pf prefix applied to the Log10Current value.
        /// </summary>
        /// <param name="pf">The prefix to use.</param>
        /// <returns>The value with the prefix applied.</returns>
        public override string ToString(Prefix pf)
        {
            // Uses a subscripted 10, unlike the plain "log" in ToLongString.
            return "log<sub>10</sub>(" + pf + Symbol + ")";
        }


        /// <summary>
        /// Gets a string that contains the quantity, symbol (with prefix).
        /// </summary>
        /// <param name="pf">The prefix to be used in the Unit's symbol.</param>
        /// <returns>A string representing quantity and symbol with the prefix indicated.</returns>
        public override string ToLongString(Prefix pf)
        {
            // A null or empty quantity drops the leading quantity and the outer parentheses.
            if (!string.IsNullOrEmpty(Quantity))
            {
                return string.Format("{0} (log({1}{2}))", Quantity, pf, Symbol);
            }
            else
            {
                return string.Format("log({0}{1})", pf, Symbol);
            }
        }

        /// <summary>
        /// Performs a deep copy of a Log10Current.
        /// </summary>
        /// <returns>A Log10Current that is a deep copy of the instance that cloned it.</returns>
        public override Unit Clone()
        {
            // Deep copy by saving and restoring, so the original unit is copied too. The core
            // version passed is null.
            Unit u = new Log10Current(this.ToJsonBag(), null);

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
        private readonly Unit originalUnit;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly float minimumCurrentRange;
    }
}
