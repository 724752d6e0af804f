using System;
using System.Collections.Generic;
using CalnoRen.Comm;
using CalnoRen.DataFiles;
using System.Diagnostics;

namespace CalnoRen.Data
{
    /// <summary>
    /// Extended DataArray for Ranged currents
    /// </summary>
    public class DataArrayCurrents : DataArray
    {
        public DataArrayCurrents(string description, DataArrayType type) : base(description, new CalnoRen.Units.MicroAmpere(), typeof(CurrentReading).ToString(), (int)type) { }

        internal DataArrayCurrents(DataArrayInfo info) : base(info) { }

        public DataArrayCurrents(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _nUnderloads;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _nOverloads;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _nOverSteps;

        /// <summary>
        /// Called when the values need to be read from a DataFile import.
        /// </summary>
        protected override void ValuesFromBag(JsonBag[] bags, Version coreVersion)
        {
            foreach (JsonBag bag in bags)
            {
                // Each bag becomes a CurrentReading, so every later cast to CurrentReading in this
                // class holds for imported data, and goes through Add so the counters include it.
                Add(new CurrentReading(bag, coreVersion));
            }
        }

        internal override void SetValues(List<IDataValue> values)
        {
            IDataValue dataValue;

            // A fresh list is built and each value goes through Add. The three counters start
            // again from zero, so they count only the new values.
            Values = new List<IDataValue>();
            _nOverloads = _nUnderloads = _nOverSteps = 0;
            foreach (IDataValue dataValue2 in values)
            {
                dataValue = dataValue2;
                Add(dataValue);
            }
        }

        /// <summary>
        /// The number of underloads in this array
        /// </summary>
        public int NUnderloads
        {
            get
            {
                return _nUnderloads;
            }
        }

        /// <summary>
        /// The number of overloads in this array
        /// </summary>
        public int NOverloads
        {
            get
            {
                return _nOverloads;
            }
        }

        /// <summary>
        /// The number of overstepped measurement in this array
        /// </summary>
        public int NOverSteps
        {
            get
            {
                return _nOverSteps;
            }
        }

        /// <summary>
        ///Get a measured value of the desired array
        /// </summary>
        public CurrentReading GetValue(int index)
        {
            // Throws on an index out of range, or an InvalidCastException if the stored value is
            // not a CurrentReading.
            CurrentReading result = (CurrentReading)Values[index];
            return result;
        }

        /// <summary>
        /// Add a value to the array
        /// </summary>
        public override void Add(IDataValue value)
        {
            // Each reading adds at most one to each counter, so after Add or AddRange the counts
            // match the readings added since the last Clear.
            _nOverloads += (((CurrentReading)value).ReadingStatus == ReadingStatus.Overload) ? 1 : 0;
            _nUnderloads += (((CurrentReading)value).ReadingStatus == ReadingStatus.Underload) ? 1 : 0;
            _nOverSteps += (((CurrentReading)value).TimingStatus == TimingStatus.OverStep) ? 1 : 0;
            // Counters are updated before the value is stored, so an invalid cast throws before
            // the array changes.
            base.Add(value);
        }

        /// <summary>
        /// Adds a collection of data points to the array.
        /// </summary>
        public override void AddRange(IEnumerable<IDataValue> values)
        {
            CurrentReading cr;
            foreach (IDataValue item in values)
            {
                cr = (CurrentReading)item;
                _nOverloads += (cr.ReadingStatus == ReadingStatus.Overload) ? 1 : 0;
                _nUnderloads += (cr.ReadingStatus == ReadingStatus.Underload) ? 1 : 0;
                _nOverSteps += (cr.TimingStatus == TimingStatus.OverStep) ? 1 : 0;
                // Each item goes straight to the base Add, so the counters are not bumped a second
                // time through this class's Add.
                base.Add(cr);
            }
        }

        /// <summary>
        /// Clear the array
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Counters are reset after the base clear so they match the now empty array.
            _nOverloads = 0;
            _nUnderloads = 0;
            _nOverSteps = 0;
        }
    }
}
