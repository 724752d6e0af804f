/*
 * Extension that returns the values of the last array of a given type in an EISData's data set.
 */
using CalnoRen.Data;
using CalnoRen.Plottables;

namespace CalnoRen.Calibration
{
    public static class EISDataExtenstions
    {
        public static double[] GetEISValuesOfType(this EISData eisData, DataArrayType type)
        {
            return eisData.EISDataSet.GetLastOfType(type).GetValues();
        }
    }
}
