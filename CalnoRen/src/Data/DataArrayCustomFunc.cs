using System;
using System.Diagnostics;
using CalnoRen.Units;

namespace CalnoRen.Data
{
    /// <summary>
    /// Creates a dataArray for a custom function of the data
    /// </summary>
    public class DataArrayCustomFunc : DataArrayFunc
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataArray[] _baseArrays;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Func<DataArray[], int, IDataValue> _convertPoint;

        /// <summary>
        /// Constructor for DataArrayCustomFunc, sets the source array, converting functional and description.
        /// </summary>
        public DataArrayCustomFunc(string description, Func<DataArray[], int, IDataValue> convertPoint, DataArray[] baseArrays, Unit unit, DataArrayType arrayType)
            : base(description, unit, arrayType)
        {
            Init(convertPoint, baseArrays);
        }

        /// <summary>
        /// Constructor for DataArrayCustomFunc, sets the source array, converting functional and description.
        /// </summary>
        public DataArrayCustomFunc(string description, DataArray sourceArray, Func<DataArray[], int, IDataValue> convertPoint, DataArray[] baseArrays, Unit unit)
            : base(sourceArray, unit)
        {
            Init(convertPoint, baseArrays);
        }

        /// <summary>
        /// Init, sets the source array, converting functional and description.
        /// </summary>
        public void Init(Func<DataArray[], int, IDataValue> convertPoint, DataArray[] baseArrays)
        {
            _convertPoint = convertPoint;
            _baseArrays = baseArrays;
            // Existing points are converted first, so the array holds all data present before live
            // updates start.
            FillArray();
            // Only the first base array drives updates; the others are read by index and must hold
            // at least as many points as it.
            if (!_baseArrays[0].IsFinished)
            {
                // The handlers stay subscribed until the source finishes or this array is
                // disposed.
                _baseArrays[0].NewDataAdded += OnSourceDataAdded;
                _baseArrays[0].Finished += OnSourceFinished;
            }
            else
            {
                // An already finished source sends no more events, so this array finishes at once.
                Finish();
            }
        }

        /// <summary>
        /// Iterates through the source array and derives the indexed array using the converting function
        /// </summary>
        protected override void FillArray()
        {
            // An empty first base array adds no points here.
            for (int i = 0; i < _baseArrays[0].Count; i++)
            {
                AddNewDataPoint(i);
            }
        }

        private void OnSourceDataAdded(object sender, ArrayDataAddedEventArgs e)
        {
            // Example: StartIndex 10 and Count 3 convert indices 10, 11 and 12.
            for (int i = e.StartIndex; i < e.StartIndex + e.Count; i++)
            {
                AddNewDataPoint(i);
            }
            // Listeners are notified once for the whole batch, after all its points are added.
            OnFuncDataAdded(e.StartIndex, e.Count);
        }

        private void OnSourceFinished(DataArray sender)
        {
            Finish();
        }

        /// <summary>
        /// Adds the next point of the derived data
        /// </summary>
        /// <param name="index">Index of the new point</param>
        protected override void AddNewDataPoint(int index)
        {
            // The function gets every base array and the index, and its result is added as a
            // single point.
            Add(_convertPoint(_baseArrays, index));
        }

        /// <summary>
        /// Unsubscribes from the first base array while it is still receiving data and releases the base arrays.
        /// </summary>
        public override void Dispose()
        {
            // Handlers are detached only while the source is unfinished, which matches the case
            // where Init attached them.
            if (_baseArrays != null && _baseArrays.Length != 0 && _baseArrays[0] != null && !_baseArrays[0].IsFinished)
            {
                _baseArrays[0].NewDataAdded -= OnSourceDataAdded;
                _baseArrays[0].Finished -= OnSourceFinished;
            }
            _baseArrays = null;
            base.Dispose();
        }
    }
}
