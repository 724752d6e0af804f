/*
 * Keeps an array whose values are the negated values of a source array and follows the source as
 * it grows. The public constructor copies existing points, then either subscribes to the source's
 * additions and completion or finishes at once if the source is already finished. Dispose removes
 * those subscriptions.
 */
using CalnoRen.Data;
using CalnoRen.Units;
using System.Diagnostics;

namespace CalnoRen.Core.Data
{
    /// <summary>
    /// Inverts the datapoints of a dataarray (-y)
    /// </summary>
    public class DataArrayInverse : DataArrayFunc
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataArray sourceArray;

        /// <summary>
        /// sourceArray stays null here; Dispose checks for that.
        /// </summary>
        internal DataArrayInverse(DataArrayInfo info) : base(info)
        {
        }

        public DataArrayInverse(DataArray array, string title, Unit unit) : base(array, unit)
        {
            sourceArray = array;
            FillArray();
            if (!array.IsFinished)
            {
                array.NewDataAdded += new DataArray.NewDataAddedEventHandler(OnSourceDataAdded);
                array.Finished += new System.Action<DataArray>(OnSourceFinished);
            }
            else
            {
                Finish();
            }
        }

        public static DataArray GetDataArrayInverse(DataArray dataArray)
        {
            DataArray result = new DataArrayInverse(dataArray, dataArray.Description, dataArray.Unit);
            return result;
        }

        private void OnSourceFinished(DataArray array)
        {
            Finish();
        }

        private void OnSourceDataAdded(object sender, ArrayDataAddedEventArgs e)
        {
            // Adds one negated point for each new source index, then raises a single event for the
            // same start and count.
            for (int i = e.StartIndex; i < e.StartIndex + e.Count; i++)
            {
                AddNewDataPoint(i);
            }
            OnFuncDataAdded(e.StartIndex, e.Count);
        }

        protected override void FillArray()
        {
            for (int i = 0; i < sourceArray.Count; i++)
            {
                AddNewDataPoint(i);
            }
        }

        public override void Dispose()
        {
            // Handlers were only attached when the source was unfinished at construction.
            if ((sourceArray != null) && (!sourceArray.IsFinished))
            {
                sourceArray.NewDataAdded -= new DataArray.NewDataAddedEventHandler(OnSourceDataAdded);
                sourceArray.Finished -= new System.Action<DataArray>(OnSourceFinished);
            }
            base.Dispose();
        }

        protected override void AddNewDataPoint(int index)
        {
            IDataValue iDataValue = sourceArray[index].Copy();
            // A source value of 0.3 becomes -0.3, and -0.3 becomes 0.3.
            iDataValue.Value *= -1;
            Add(iDataValue);
        }
    }
}
