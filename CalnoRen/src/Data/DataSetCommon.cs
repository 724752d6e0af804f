using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Data
{
    /// <summary>
    /// A class that holds a collection of DataArrays, with a few helper functions.
    /// </summary>
    public partial class DataSetCommon : DataSet
    {
        /// <summary>
        /// Clones this instance without link between the list
        /// </summary>
        /// <returns>clone of this list (DataArray components are cloned as well)</returns>
        public DataSetCommon Clone()
        {
            DataSetCommon ndatasetresult = new DataSetCommon();

            foreach (DataArray datarr in this)
            {
                // Clone(true) is used so the copy shares no array data with this set; AddDataArray
                // keeps the original order, so the GetLast helpers return the matching array in
                // the copy.
                ndatasetresult.AddDataArray(datarr.Clone(true));
            }

            return ndatasetresult;
        }

        /// <summary>
        /// Returns the last DataArrayPotentials in the current DataSet, or null if there is none.
        /// </summary>
        /// <returns></returns>
        public DataArrayPotentials GetLastPotentialDataArray()
        {
            // FindLast returns the most recently added match; the 'as' cast also yields null when
            // a Potential-typed array is not a DataArrayPotentials.
            return arrays.FindLast(a => a.ArrayType == (int)DataArrayType.Potential) as DataArrayPotentials;
        }

        /// <summary>
        /// Returns the last DataArrayCurrents in the current DataSet, or null if there is none.
        /// </summary>
        /// <returns></returns>
        public DataArrayCurrents GetLastCurrentDataArray()
        {
            return arrays.FindLast(a => a.ArrayType == (int)DataArrayType.Current) as DataArrayCurrents;
        }

        /// <summary>
        /// Returns the last DataArrayTime in the current DataSet, or null if there is none.
        /// </summary>
        /// <returns></returns>
        public DataArrayTime GetLastTimeDataArray()
        {
            return arrays.FindLast(a => a.ArrayType == (int)DataArrayType.Time) as DataArrayTime;
        }

        /// <summary>
        /// Returns the last DataArrayCharge in the current DataSet, or null if there is none.
        /// </summary>
        /// <returns></returns>
        public DataArrayCharge GetLastChargeDataArray()
        {
            return arrays.FindLast(a => a.ArrayType == (int)DataArrayType.Charge) as DataArrayCharge;
        }

        /// <summary>
        /// Returns the last DataArray of type AuxInputValue in the current DataSet, or null if it does not yet exist.
        /// </summary>
        /// <returns></returns>
        public DataArray GetLastAuxInputValueDataArray()
        {
            // No cast here, so any array marked AuxInputValue is returned whatever its concrete
            // class.
            return arrays.FindLast(a => a.ArrayType == (int)DataArrayType.AuxInput);
        }

        public override JsonBag ToJsonBag()
        {
            var jb = base.ToJsonBag();
            // The key is the enum member's name, so renaming JsonKey.Type changes the stored key.
            // GetType() gives the runtime type, so a subclass records its own name, not this one.
            jb[JsonKey.Type.ToString()] = GetType().ToString();
            return jb;
        }

        private enum JsonKey
        {
            Type
        }
    }

}
