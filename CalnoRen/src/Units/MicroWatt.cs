/*
 * Defines a unit with the symbol μW that keeps the unit it was created from, writes itself to a
 * JsonBag tagged with its runtime type, and clones itself from that bag.
 */
using System;
using JsonBag = CalnoRen.DataFiles.JsonBag;
namespace CalnoRen.Units
{
    public partial class MicroWatt : AdjustedSIPrefixUnit, IDerivedUnit
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Unit originalUnit;
        public MicroWatt(Unit originalUnit) : base("μW", "μ", "0.777467")
        {
            this.originalUnit = originalUnit;
        }
        public override DataFiles.JsonBag ToJsonBag()
        {
            JsonBag result = base.ToJsonBag();

            // The runtime type name is stored under the "Type" key, so the bag records which
            // concrete unit class produced it.
            result[nameof(Type)] = GetType().ToString();

            return result;
        }
        public override Unit Clone()
        {
            return new MicroWatt(ToJsonBag(), null);
        }
        public Unit OriginalUnit
        {
            get
            {
                return originalUnit;
            }
        }
    }
}
