/*
 * Gives a unit four scale prefixes with factors 1e-3, 1, 1e3 and 1e6. Both constructors build the
 * same list after the base constructor has run. The JSON form is tagged with the runtime type
 * name.
 */
using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    public abstract class AdjustedSIPrefixUnit : Unit
    {
        public AdjustedSIPrefixUnit(string s, string q, string a) : base(s, q, a)
        {
            Prefix[] prefixList = {
                new Prefix(1e-3, "m"),
                new Prefix(1, ""),
                new Prefix(1e3, "k"),
                new Prefix(1e6, "")
            };
            foreach (Prefix pre in prefixList)
                Prefixes.Add(pre);
            // Index 1 is the factor-1 prefix because the entries are added in ascending order.
            DefaultPrefix = Prefixes[1];
        }

        public AdjustedSIPrefixUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
            Prefixes.Add(new Prefix(1e-3, "m"));
            Prefixes.Add(new Prefix(1, ""));
            Prefixes.Add(new Prefix(1e3, "k"));
            Prefixes.Add(new Prefix(1e6, ""));
            DefaultPrefix = Prefixes[1];
        }

        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            // The key is the enum name "Type". It is the same string every unit class writes, so
            // the value is the full name of the most derived runtime type.
            bag[AdjustedSIPrefixKey.Type.ToString()] = GetType().ToString();
            return bag;
        }

        private enum AdjustedSIPrefixKey
        {
            Type
        }
    }
}
