using System;
using System.Collections.Generic;
using System.Linq;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Techniques.Impedance;

// Constructors of the plottable classes that their callers use (their partial files with these
// constructors are not in the tree).
namespace CalnoRen.Plottables
{
    public partial class EISData
    {
        /// <summary>EIS data with a new, empty data set.</summary>
        internal EISData(enumScanType scanType, enumFrequencyType freqType, bool isGstat = false, List<double> freqs = null)
            : this(scanType, freqType, new DataSetEIS(), isGstat, freqs)
        {
        }

        /// <summary>
        /// EIS data from a <see cref="JsonBag"/> written by <see cref="ToJsonBag"/>. The stored
        /// appearances and titles of the frequency curves are not read back: they get defaults.
        /// </summary>
        public EISData(JsonBag bag, Version coreVersion, bool isGEIS) : base(bag, coreVersion)
        {
            var scanType = bag.ContainsKey(EISJsonKey.ScanType.ToString()) ? (enumScanType)bag.GetValue<int>(EISJsonKey.ScanType.ToString()) : enumScanType.Fixed;
            var freqType = bag.ContainsKey(EISJsonKey.FreqType.ToString()) ? (enumFrequencyType)bag.GetValue<int>(EISJsonKey.FreqType.ToString()) : enumFrequencyType.Fixed;
            string cdcString = bag.ContainsKey(EISJsonKey.CDC.ToString()) ? bag.GetValue<string>(EISJsonKey.CDC.ToString()) : string.Empty;
            double[] fitValues = bag.ContainsKey(EISJsonKey.FitValues.ToString()) ? bag.GetValueArray<double>(EISJsonKey.FitValues.ToString()) : null;
            float ocp = bag.ContainsKey(EISJsonKey.OcpValue.ToString()) ? bag.GetValue<float>(EISJsonKey.OcpValue.ToString()) : float.NaN;
            var subScanList = new List<EISDataSubScan>();
            if (bag.ContainsKey(EISJsonKey.SubScans.ToString()))
                subScanList.AddRange(bag.GetValueArray<JsonBag>(EISJsonKey.SubScans.ToString()).Select(b => new EISDataSubScan(this, b, coreVersion, isGEIS)));
            DataSetEIS dataSet = bag.ContainsKey(EISJsonKey.DataSet.ToString()) ? new DataSetEIS(bag.GetValue<JsonBag>(EISJsonKey.DataSet.ToString()), coreVersion) : new DataSetEIS();
            InitializeFromJson(scanType, freqType, cdcString, fitValues, subScanList, dataSet, ocp, new List<(VisualSettings, VisualSettings)>(), new List<(string, string)>(), isGEIS);
        }
    }

    public partial class EISData
    {
        private bool calcImpedancePhase;

        /// <summary>
        /// When set, rows added later get the phase computed from Zre and Zim (in degrees)
        /// instead of the phase passed in.
        /// </summary>
        public void SetCalcImpedancePhase(bool calculate)
        {
            calcImpedancePhase = calculate;
        }

        /// <summary>The potential range of the given row in the last potential array.</summary>
        public PotentialRange GetPotentialRange(int index)
        {
            return ((VoltageReading)GetDataSet().GetLastPotentialDataArray()[index]).Range;
        }
    }

    public partial class EISDataSubScan
    {
        /// <summary>Empty sub-scan, filled by <see cref="LoadFromJsonAsync"/>.</summary>
        private EISDataSubScan()
        {
        }
    }

    public partial class VisualSettings
    {
        /// <summary>Default appearance: automatic colour, square filled symbols, line width 1.</summary>
        public VisualSettings()
        {
            mvarUseDefaultSettings = true;
            mvarAutoAssignColor = true;
            mvarColor = BitConverter.ToInt32(BitConverter.GetBytes(255u), 0);
            mvarSymbolType = Symbol.Square;
            mvarSymbolFill = true;
            mvarSymbolSize = new System.Drawing.Size(5, 5);
            mvarLineWidth = 1;
        }

        /// <summary>Settings read from a <see cref="JsonBag"/> written by <see cref="ToJsonBag"/>; missing keys keep the defaults.</summary>
        public VisualSettings(JsonBag bag, Version coreVersion) : this()
        {
            if (bag.ContainsKey(SettingKey.AutoAssignColor.ToString()))
                mvarAutoAssignColor = bag.GetValue<bool>(SettingKey.AutoAssignColor.ToString());
            if (bag.ContainsKey(SettingKey.Color.ToString()))
                mvarColor = bag.GetValue<int>(SettingKey.Color.ToString());
            if (bag.ContainsKey(SettingKey.LineWidth.ToString()))
                mvarLineWidth = bag.GetValue<int>(SettingKey.LineWidth.ToString());
            if (bag.ContainsKey(SettingKey.SymbolSize.ToString()))
            {
                int size = bag.GetValue<int>(SettingKey.SymbolSize.ToString());
                mvarSymbolSize = new System.Drawing.Size(size, size);
            }
            if (bag.ContainsKey(SettingKey.SymbolType.ToString()))
                mvarSymbolType = (Symbol)bag.GetValue<int>(SettingKey.SymbolType.ToString());
            if (bag.ContainsKey(SettingKey.SymbolFill.ToString()))
                mvarSymbolFill = bag.GetValue<bool>(SettingKey.SymbolFill.ToString());
            if (bag.ContainsKey(SettingKey.NoLine.ToString()))
                mvarHideCurveLine = bag.GetValue<bool>(SettingKey.NoLine.ToString());
        }

        /// <summary>A copy of the given settings.</summary>
        public VisualSettings(VisualSettings source) : this()
        {
            mvarUseDefaultSettings = source.mvarUseDefaultSettings;
            mvarAutoAssignColor = source.mvarAutoAssignColor;
            mvarColor = source.mvarColor;
            mvarSymbolType = source.mvarSymbolType;
            mvarSymbolFill = source.mvarSymbolFill;
            mvarSymbolSize = source.mvarSymbolSize;
            mvarLineWidth = source.mvarLineWidth;
            mvarHideCurveLine = source.mvarHideCurveLine;
        }
    }
}

namespace CalnoRen.Data
{
    public partial class DataSetCommon
    {
        public DataSetCommon()
        {
        }

        public DataSetCommon(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
        }
    }
}
