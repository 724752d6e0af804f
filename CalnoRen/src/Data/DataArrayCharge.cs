namespace CalnoRen.Data
{
    /// <summary>
    /// Datastructure holding a charge signal and underlying signal (e.g. currents)
    /// </summary>
    public class DataArrayCharge : DataArrayIntegrate
    {
        internal DataArrayCharge(DataArrayInfo info) : base(info) { }

        public DataArrayCharge(CalnoRen.DataFiles.JsonBag bag, System.Version coreVersion) : base(bag, coreVersion) { }

        /// <summary>Charge of the current array over the time array, filled as currents arrive.</summary>
        public DataArrayCharge(DataArray timeArray, DataArray currentArray, string description) : base(timeArray, currentArray, description, new CalnoRen.Units.MicroCoulomb())
        {
            SetArrayType((int)DataArrayType.Charge);
        }

        /// <summary>
        /// The underlying current array
        /// </summary>
        public DataArrayCurrents CurrentArray
        {
            // The cast yields null when the integrated array is not a DataArrayCurrents, so
            // callers must handle a null result.
            get { return _arrayY as DataArrayCurrents; }
        }
    }
}
