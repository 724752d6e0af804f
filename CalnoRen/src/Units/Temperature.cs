using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    /// <summary>
    /// Temperature Class.
    /// </summary>
    public partial class Temperature : Unit
    {
        /// <summary>
        ///Create a new instance of Temperature.
        /// </summary>
        public Temperature()
            : base(string.Empty, "°", TypeID)
        {
            FormatString = "N1";
            //Add the, currently only available, prefix for this unit
            Prefixes.Add(new Prefix(1, "C"));
            // Must follow the Add, since Prefixes[0] exists only after it. The "C" prefix after
            // the "°" symbol gives degrees Celsius.
            DefaultPrefix = Prefixes[0];  //Set the default prefix to the Identity prefix
        }

        public override JsonBag ToJsonBag()
        {
            // The key is the enum member name, so renaming Type changes saved records.
            string key = TemperatureKey.Type.ToString();
            var bag = base.ToJsonBag();
            bag[key] = GetType().ToString();
            return bag;
        }

        public override Unit Clone()
        {
            // Built from the constructor, so changes to this instance are not copied.
            Unit clone = new Temperature();
            return clone;
        }

        private enum TemperatureKey
        {
            Type = 0,
        }
    }
}
