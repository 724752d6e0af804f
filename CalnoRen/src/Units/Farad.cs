/*
 * Farad adds its runtime type name to the base JSON bag under the "Type" key.
 */
using CalnoRen.DataFiles;
using System;

namespace CalnoRen.Units
{
    public partial class Farad : SIPrefixUnit
    {
        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            bag[FaradKey.Type.ToString()] = GetType().ToString();
            return bag;
        }

        private enum FaradKey
        {
            Type
        }

        /// <summary>
        /// A copy is made by rebuilding a Farad from its own JSON bag, passing a null core version.
        /// </summary>
        public override Unit Clone()
        {
            return new Farad(ToJsonBag(), null);
        }
    }
}
