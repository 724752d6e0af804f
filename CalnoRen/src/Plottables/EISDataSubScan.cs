using System.Numerics;
using CalnoRen.Data;
using CalnoRen.Techniques.Impedance;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalnoRen.DataFiles;
using System;

namespace CalnoRen.Plottables
{
    /// <summary>
    /// Class containing the data of a single subscan of an EIS scan
    /// </summary>
    public partial class EISDataSubScan : EISData
    {
        #region Private Fields
        /// <summary>
        /// Hidden from debugger views. The parent is still reachable through ParentEISData.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private EISData parentEISData;
        #endregion
        #region Constructors
        /// <summary>
        /// Creates a new instance of the <see cref="EISDataSubScan"/> class
        /// </summary>
        public EISDataSubScan(EISData parentEISData, enumScanType scanType, enumFrequencyType freqType, bool isGEIS) : base (scanType, freqType, isGEIS, null)
        {
            this.SetParent(parentEISData);
            // Only this constructor copies the parent's title. The others keep whatever title the
            // base constructor gives.
            this.Title = parentEISData.Title;
        }
        /// <summary>
        /// Creates a new instance of the <see cref="EISDataSubScan"/> class
        /// </summary>
        public EISDataSubScan(EISData parentEISData, enumScanType scanType, enumFrequencyType freqType, DataSetEIS dataSet, bool isGEIS) : base(scanType, freqType, dataSet, isGEIS, null)
        {
            // Each constructor must set the parent, since NFrequencies and OCPValue depend on it.
            this.SetParent(parentEISData);
        }
        /// <summary>
        /// Creates a new instance of the <see cref="EISDataSubScan"/> class based on an existing <see cref="EISData"/>
        /// </summary>
        public EISDataSubScan(EISData parentEISData, EISData subscan, bool cloneData = true) : base (subscan, cloneData)
        {
            this.SetParent(parentEISData);
        }
        /// <summary>
        /// Creates a new instance of the EIS Data SubScan class from a JSON file
        /// </summary>
        public EISDataSubScan(EISData parentEISData, JsonBag bag, Version coreVersion, bool isGEIS) : base(bag, coreVersion, isGEIS)
        {
            this.SetParent(parentEISData);
        }
        /// <summary>
        /// Reads a new <see cref="EISDataSubScan"/> belonging to the given parent from a JSON reader
        /// </summary>
        internal static async Task<EISDataSubScan> LoadFromJsonAsync(JsonReader reader, Version coreVersion, EISData parent, bool isGEIS, CancellationToken cancellationToken)
        {
            EISDataSubScan subscan = new EISDataSubScan();
            // Parent and XUnit are set before reading, so anything during the read that uses
            // NFrequencies, OCPValue or XUnit already sees the parent's values.
            subscan.SetParent(parent);
            subscan.XUnit = parent.XUnit;
            await ReadJsonAsync(reader, coreVersion, isGEIS, cancellationToken, subscan);
            return subscan;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the parent EIS Data if this is a sub-scan
        /// </summary>
        public EISData ParentEISData { get { return this.parentEISData; } }
        #endregion
        #region Private methods
        /// <summary>
        /// Sets the parent EIS data of this <see cref="EISDataSubScan"/> to the provided value
        /// </summary>
        private void SetParent(EISData parent)
        {
            this.parentEISData = parent;
        }
        #endregion

        #region internal & override methods
        public override int NFrequencies
        {
            get
            {
                                // A sub-scan always reports the same frequency count as its
                                // parent. ParentEISData must be set first, or this throws
                                // NullReferenceException.
                                return ParentEISData.NFrequencies;
            }
        }

        public override float OCPValue
        {
            get
            {
                                return ParentEISData.OCPValue;
            }
        }

        /// <summary>
        /// Writes are discarded because OCPValue always reads the parent's value, so the sub-scan
        /// never holds its own.
        /// </summary>
        internal override void SetOcpValue(float value) { }
        #endregion

    }
}
