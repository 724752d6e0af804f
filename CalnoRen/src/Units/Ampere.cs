/*
 * Ampere adds its runtime type name to the base JSON bag under the "Type" key.
 */
using CalnoRen.DataFiles;
using System;

namespace CalnoRen.Units
{
    public partial class Ampere : SIPrefixUnit
    {
        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            bag[AmpereKey.Type.ToString()] = GetType().ToString();
            return bag;
        }

        private enum AmpereKey
        {
            Type
        }

        /// <summary>
        /// A copy is made by rebuilding an Ampere from its own JSON bag, passing a null core
        /// version.
        /// </summary>
        public override Unit Clone()
        {
            return new Ampere(ToJsonBag(), null);
        }
    }
}
