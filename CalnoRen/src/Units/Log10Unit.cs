/*
 * Represents a unit on a base-10 logarithmic scale that wraps the unit it came from. Every
 * constructor sets IsLogarithmic, and all but the symbol constructor also keep the wrapped unit.
 * ToJsonBag writes that unit under the OUnit key, which the bag constructor and Clone read back.
 */
using Newtonsoft.Json;

using CalnoRen.DataFiles;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CalnoRen.Units
{
    public class Log10Unit : FixedUnit, IDerivedUnit
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Unit originalUnit;

        public Unit OriginalUnit { get { return originalUnit; } }

        /// <summary>
        /// Takes its names from the wrapped unit but stores a Clone of it rather than the passed
        /// instance.
        /// </summary>
        public Log10Unit(Unit originalUnit) : this(originalUnit.Symbol, originalUnit.Quantity, originalUnit.Abbreviation)
        {
            this.originalUnit = originalUnit.Clone();
        }
        public Log10Unit(string s, string q, string a) : base(s, q, a)
        {
            IsLogarithmic = true;
        }

        public Log10Unit(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
            originalUnit = Unit.FromJsonBag(bag.GetValue<JsonBag>(ChannelKind.OUnit.ToString()), coreVersion);
            IsLogarithmic = true;
        }

        /// <summary>
        /// Reads properties by ChannelKind name and uses only OUnit. The result goes through the
        /// Unit constructor, so OUnit must be present.
        /// </summary>
        public static async Task<Log10Unit> Log10UnitFromJson(JsonReader jr)
        {
            Unit o = null;

            await JsonReaderExtensions.ReadEnumPropertiesAsync<ChannelKind>(jr, new Func<ChannelKind, Task>(async (key) =>
            {
                switch (key)
                {
                    case ChannelKind.OUnit:
                        o = await FromJsonBagAsync(jr).ConfigureAwait(false);
                        break;
                }
            }), true).ConfigureAwait(false);

            return new Log10Unit(o);
        }

        /// <summary>
        /// Raises 10 to the given value: 2 gives 100, and -1 gives 0.1.
        /// </summary>
        public double ConvertValue(double originalvalue)
        {
            return Math.Pow(10, originalvalue);
        }

        public override string ToString()
        {
            return "Log10 " + Symbol + "";
        }

        public override string ToLongString(Prefix pf)
        {
            if (!string.IsNullOrEmpty(Quantity))
            {
                return "Log10 " + Quantity + " (" + Symbol + ")";
            }
            else
            {
                return "Log10 " + Symbol + "";
            }
        }

        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            bag[ChannelKind.Type.ToString()] = GetType().ToString();
            bag[ChannelKind.OUnit.ToString()] = OriginalUnit.ToJsonBag();
            return bag;
        }

        /// <summary>
        /// Copies by round-tripping through ToJsonBag and the bag constructor, which rebuilds the
        /// wrapped unit as well.
        /// </summary>
        public override Unit Clone()
        {
            return new Log10Unit(ToJsonBag(), null);
        }
    }
}
