/*
 * A unit with no real scaling. Each of its three constructors lets the base build the unit first,
 * then adds a single factor-1 prefix and makes it the default. Its JSON form carries the runtime
 * type name.
 */
using CalnoRen.DataFiles;
using System;

namespace CalnoRen.Units
{
    public class FixedUnit : Unit
    {
        public FixedUnit(string s, string q, string a) : base(s, q, a)
        {
            initialize();
        }

        public FixedUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
            initialize();
        }

        public FixedUnit(string serializedString) : base (serializedString)
        {
            initialize();
        }

        void initialize()
        {
            Prefixes.Add(new Prefix(1, ""));
            DefaultPrefix = Prefixes[0];
        }

        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            bag[FixedUnitKey.Type.ToString()] = GetType().ToString();
            return bag;
        }

        private enum FixedUnitKey
        {
            Type
        }

        /// <summary>
        /// The copy is rebuilt from this unit's JSON bag, so it gets its prefix again from
        /// initialize.
        /// </summary>
        public override Unit Clone()
        {
            return new FixedUnit(ToJsonBag(), null);
        }
    }
}
