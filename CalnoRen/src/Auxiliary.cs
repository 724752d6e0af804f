/*
 * Maps an extra-value kind to the unit its readings are shown in.
 */
using System;
using CalnoRen.Comm;
using CalnoRen.Data;

namespace CalnoRen
{
    public static class Auxiliary
    {
        public static Units.Unit GetUnit(EnumExtraValue extraValueType)
        {
            // Only AuxInput gets VauxV; Reverse and every other value, including None, fall back
            // to MicroAmpere.
            if (extraValueType == EnumExtraValue.AuxInput)
                return new Units.VauxV();
            else if (extraValueType == EnumExtraValue.Reverse)
                return new Units.MicroAmpere();
            else
                return new Units.MicroAmpere();
        }
    }
}
