using Newtonsoft.Json;
using CalnoRen.DataFiles;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CalnoRen.Units
{
    /// <summary>
    /// A unit of a quantity that is integrated over another quantity
    /// </summary>
    public class IntegralUnit : FixedUnit, IDerivedUnit
    {
        /// <summary>
        /// Unit of the original quantity
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Unit originalUnit;
        /// <summary>
        /// Unit of the quantity that the original quantity is integrated over
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Unit xUnit;
        /// <summary>
        /// Constructs a new <see cref="IntegralUnit"/> using the provided units
        /// </summary>
        /// <param name="yUnit">Unit of the integrated quantity</param>
        /// <param name="xUnit">Unit of the quantity that the integral unit is integrated over</param>
        public IntegralUnit(Unit xUnit, Unit yUnit) : base(string.Format(StringTable.Get(-932453245), yUnit, xUnit), StringTable.Get(-932453206), StringTable.Get(-932453211))
        {
            this.originalUnit = yUnit;
            this.xUnit = xUnit;
        }
        /// <summary>
        /// Clone round-trips through ToJsonBag and the bag constructor, so every field a subclass
        /// adds must also be serialized there or it is lost in the copy. A null core version means
        /// the bag is read as current.
        /// </summary>
        override public Unit Clone() => new IntegralUnit(this.ToJsonBag(), null);
        /// <summary>
        /// Deserializes a unit from a json bag
        /// </summary>
        /// <param name="bag">Json bag object to deserialize from</param>
        /// <param name="coreVersion">Version of CalnoRen.Core.Simplified.NETStandard that produced the json bag, set to null to assume "present"</param>
        public IntegralUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
            UnitConversionKind orgUnitKey = UnitConversionKind.OrgUnit;
            // OrgUnit and XUnit must both be present in the bag, because these keys are the ones
            // ToJsonBag writes.
            Unit unit = Unit.FromJsonBag(bag.GetValue<JsonBag>(orgUnitKey.ToString()), coreVersion);
            this.originalUnit = unit;
            UnitConversionKind xUnitKey = UnitConversionKind.XUnit;
            this.xUnit = Unit.FromJsonBag(bag.GetValue<JsonBag>(xUnitKey.ToString()), coreVersion);
        }
        /// <summary>
        /// Deserializes a unit from json using a json reader
        /// </summary>
        /// <param name="jr">Json reader that is reading the unit</param>
        /// <returns>Deserialized unit</returns>
        public static async Task<IntegralUnit> IntegralUnitFromJson(JsonReader jr)
        {
            Unit loadedXUnit = null;
            Unit loadedYUnit = null;
            await JsonReaderExtensions.ReadEnumPropertiesAsync<UnitConversionKind>(jr, async (role) =>
            {
                switch (role)
                {
                    case UnitConversionKind.OrgUnit:
                        // The stored OrgUnit entry is the integrated quantity's unit. It is passed
                        // as the constructor's second argument, yUnit, not its first.
                        loadedYUnit = await Unit.FromJsonBagAsync(jr).ConfigureAwait(false);
                        break;
                    case UnitConversionKind.XUnit:
                        loadedXUnit = await Unit.FromJsonBagAsync(jr).ConfigureAwait(false);
                        break;
                }
            }, true).ConfigureAwait(false);
            // The constructor takes the x unit first and the y unit second, the reverse of the
            // order the properties are read in. If either property is absent from the json, the
            // matching argument stays null.
            IntegralUnit unit = new IntegralUnit(loadedXUnit, loadedYUnit);
            return unit;
        }
        /// <summary>
        /// Unit of the original quantity
        /// </summary>
        public Unit OriginalUnit => this.originalUnit;
        /// <summary>
        /// Serializes the unit to a json bag
        /// </summary>
        public override JsonBag ToJsonBag()
        {
            JsonBag jsonBag = base.ToJsonBag();
            UnitConversionKind typeKey = UnitConversionKind.Type;
            // The runtime type name is written so that Unit.FromJsonBag can pick the concrete
            // class when reading the data back. It must stay in step with the keys that the bag
            // constructor reads.
            jsonBag[typeKey.ToString()] = this.GetType().ToString();
            UnitConversionKind orgUnitKey = UnitConversionKind.OrgUnit;
            jsonBag[orgUnitKey.ToString()] = this.originalUnit.ToJsonBag();
            UnitConversionKind xUnitKey = UnitConversionKind.XUnit;
            jsonBag[xUnitKey.ToString()] = this.xUnit.ToJsonBag();
            return jsonBag;
        }
    }
}
