/*
 * Describes a unit formed as y over x squared and keeps both units so it can be saved and rebuilt.
 * The symbol is composed once at construction from the two units' string forms. ToJsonBag stores y
 * under OrgUnit and x under XUnit, and the bag constructor, the streaming reader and Clone all
 * rebuild from those keys.
 */
using Newtonsoft.Json;

using CalnoRen.DataFiles;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CalnoRen.Units
{
    public class SecondDerivativeUnit : FixedUnit, IDerivedUnit
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Unit xUnit;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Unit yUnit;

        /// <summary>
        /// Exposes the numerator unit y; the x unit has no public getter.
        /// </summary>
        public Unit OriginalUnit { get { return yUnit; } }

        /// <summary>
        /// Stores the given unit instances without copying them. For example, y printing as m and x
        /// as s gives the symbol m/s².
        /// </summary>
        public SecondDerivativeUnit(Unit xUnit, Unit yUnit) : base(string.Format("{0}/{1}²", yUnit, xUnit), "SecondDerivative", "/²")
        {
            this.yUnit = yUnit;
            this.xUnit = xUnit;
        }

        public SecondDerivativeUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
            xUnit = Unit.FromJsonBag(bag.GetValue<JsonBag>(UnitConversionKind.XUnit.ToString()), coreVersion);
            yUnit = Unit.FromJsonBag(bag.GetValue<JsonBag>(UnitConversionKind.OrgUnit.ToString()), coreVersion);
        }

        /// <summary>
        /// Properties may arrive in any order because each is matched by key, and a missing key
        /// leaves its unit null.
        /// </summary>
        public static async Task<SecondDerivativeUnit> SecondDerivativeUnitFromJson(JsonReader jr)
        {
            Unit x = null;
            Unit y = null;
            await JsonReaderExtensions.ReadEnumPropertiesAsync<UnitConversionKind>(jr, new Func<UnitConversionKind, Task>(async (key) =>
            {
                switch (key)
                {
                    case UnitConversionKind.OrgUnit:
                        y = await FromJsonBagAsync(jr).ConfigureAwait(false);
                        break;
                    case UnitConversionKind.XUnit:
                        x = await FromJsonBagAsync(jr).ConfigureAwait(false);
                        break;
                }
            }), true).ConfigureAwait(false);

            return new SecondDerivativeUnit(x, y);
        }

        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            bag[UnitConversionKind.Type.ToString()] = GetType().ToString();
            bag[UnitConversionKind.OrgUnit.ToString()] = yUnit.ToJsonBag();
            bag[UnitConversionKind.XUnit.ToString()] = xUnit.ToJsonBag();
            return bag;
        }

        /// <summary>
        /// Copies through a full JsonBag round trip, so both x and y are rebuilt rather than
        /// shared.
        /// </summary>
        public override Unit Clone()
        {
            return new SecondDerivativeUnit(ToJsonBag(), null);
        }
    }
}
