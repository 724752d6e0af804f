/*
 * Index is a fixed, unscaled unit that adds its runtime type name to the JSON bag and clones
 * itself by rebuilding from that bag.
 */
using CalnoRen.DataFiles;
using System;

namespace CalnoRen.Units
{
    public partial class Index : FixedUnit
    {
        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            bag[IndexKey.Type.ToString()] = GetType().ToString();
            return bag;
        }

        private enum IndexKey
        {
            Type
        }

        public override Unit Clone()
        {
            return new Index(ToJsonBag(), null);
        }
    }
}
