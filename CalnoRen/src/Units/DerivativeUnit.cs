using CalnoRen.DataFiles;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CalnoRen.Units
{
    /// <summary>
    /// Describes the derivative of one SI derived unit vs another(for example: y' = dy/dx where y is the charge, nanoCoulomb and x is the number of cycles = nanoCoulomb per cycle). The semantics can be different.
    /// </summary>
    public class DerivativeUnit : FixedUnit, IDerivedUnit
    {
        /// <summary>
        /// Independent variable, the denominator of the symbol.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Unit x;

        /// <summary>
        /// Original unit, the numerator of the symbol.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Unit y;

        /// <summary>
        /// Creates a new derived unit.
        /// </summary>
        /// <param name="xUnit">the unit of the independent variable</param>
        /// <param name="yUnit">the original unit</param>
        public DerivativeUnit(Units.Unit xUnit, Units.Unit yUnit)
            : base(string.Format("{0}/{1}", yUnit, xUnit), "Derivative", "Derivative unit")
        {
            // Arguments come in x, y order, but the symbol puts y first, so swapping them labels
            // the reciprocal. For example, nC over cycle reads "nC/cycle".
            y = yUnit;
            x = xUnit;
        }

        /// <summary>
        /// Creates a new derived unit from a generic object.
        /// </summary>
        /// <param name="coreVersion">instrument core version</param>
        public DerivativeUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
            // Keys are the enum names "XUnit" and "OrgUnit". They must match what ToJsonBag
            // writes, or a saved unit will not load back.
            x = Unit.FromJsonBag(bag.GetValue<JsonBag>(Enum.GetName(typeof(UnitConversionKind), UnitConversionKind.XUnit)), coreVersion);
            y = Unit.FromJsonBag(bag.GetValue<JsonBag>(Enum.GetName(typeof(UnitConversionKind), UnitConversionKind.OrgUnit)), coreVersion);
        }

        /// <summary>
        ///  Creates a new derived unit from a json string.
        /// </summary>
        public static async Task<DerivativeUnit> DerivativeUnitFromJson(Newtonsoft.Json.JsonReader jr)
        {
            // A property absent from the JSON leaves its unit null, and that null is passed to the
            // constructor.
            Unit xu = null, yu = null;
            await JsonReaderExtensions.ReadEnumPropertiesAsync<UnitConversionKind>(jr, async (p) =>
            {
                // Properties other than XUnit and OrgUnit are ignored.
                switch (p)
                {
                    case UnitConversionKind.XUnit: xu = await FromJsonBagAsync(jr).ConfigureAwait(false); break;
                    case UnitConversionKind.OrgUnit: yu = await FromJsonBagAsync(jr).ConfigureAwait(false); break;
                }
            }, true).ConfigureAwait(false);
            return new DerivativeUnit(xu, yu);
        }

        /// <summary>
        /// Gets the original unit
        /// </summary>
        public Unit OriginalUnit
        {
            get
            {
                // Only the original unit is exposed; the x unit has no accessor here.
                return y;
            }
        }

        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            // Stores the runtime type's full name under the "Type" key, so a subclass records its
            // own type, not DerivativeUnit.
            bag[Enum.GetName(typeof(UnitConversionKind), UnitConversionKind.Type)] = this.GetType().ToString();
            bag[Enum.GetName(typeof(UnitConversionKind), UnitConversionKind.OrgUnit)] = y.ToJsonBag();
            bag[Enum.GetName(typeof(UnitConversionKind), UnitConversionKind.XUnit)] = x.ToJsonBag();
            return bag;
        }

        /// <summary>
        /// Creates a clone of the unit.
        /// </summary>
        public override Unit Clone()
        {
            // Clones by a JSON round trip with a null core version, so only what ToJsonBag writes
            // carries over.
            Unit u = new DerivativeUnit(this.ToJsonBag(), null);
            return u;
        }
    }
}
