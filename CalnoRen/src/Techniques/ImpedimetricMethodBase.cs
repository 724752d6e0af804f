/*
 * Base class for impedance techniques. It holds the frequency settings (fixed frequency, minimum
 * and maximum, count, mode and a custom list), two sampling-time values, an equilibration limit,
 * pretreatment flags and a set of iteration overrides. From these it derives point counts, scan
 * counts, the frequency list and duration estimates. ScanType and FreqType are shared switches
 * that choose the branch in nPoints, NScans, Freqs and every duration method. The class also
 * validates these settings and writes them as named lines in a method file, then reads them back.
 * A subclass must assign IterationMethodOverrides before ForceMaxHStabFilter is set or before
 * serializing or deserializing, because all three dereference it.
 */
using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using CalnoRen;
using CalnoRen.Core.Techniques;
using CalnoRen.Techniques.Impedance;
using CalnoRen.Units;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Subclasses supply ScanType and the PGScan point and scan counts. Everything else about
    /// frequencies, timing and file I/O lives here.
    /// </summary>
    public abstract class ImpedimetricMethodBase : TimeMethod
    {
        /// <summary>
        /// Get the device capabilities
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private DeviceCapabilities _deviceCapab;
        /// <summary>
        /// Readonly settings object
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private readonly EISSettings _eisSettings;

        /// <summary>
        /// Public field, not a SetField property, so changing it raises nothing. Serialization
        /// writes this field, not a value from the overrides, but only while the MaxPGAgain
        /// override flag is set. Deserialization sets both the flag and this field.
        /// </summary>
        public int MaxPGAgain = 3;

        /// <summary>
        /// Holds the scan type.
        /// </summary>
        protected enumScanType _scanType = enumScanType.Fixed;

        /// <summary>
        /// Sets the initial state that deserialization later overwrites key by key. Keys missing
        /// from a file keep these defaults.
        /// </summary>
        public ImpedimetricMethodBase(int technique) : base(technique)
        {
            //Initial specification
            _eisSettings = new EISSettingsPS3();

            // ScanType is abstract, so this runs the subclass's setter before the subclass
            // constructor body has run. That setter cannot depend on fields the subclass
            // constructor assigns.
            ScanType = enumScanType.Fixed;
            FreqType = enumFrequencyType.Scan;

            // Default logarithmic scan of 41 points from 50000 Hz down to 5 Hz. The range is
            // log10(50000) − log10(5) = 4 decades, and 40 intervals over 4 decades give exactly 10
            // points per decade.
            MinFrequency = 5.0f;
            MaxFrequency = 50000;
            nFrequencies = 41;

            // Default capabilities, built with a null argument. These stored capabilities are used
            // by GetSingleFrequencyDuration, by the wireless check in GetDurationAtFrequency and
            // as the fallback in GetPointsPerSecond.
            SetDeviceCapabilities(new CalnoRen3Capabilities(null));
        }
        /// <summary>
        /// Internal accessors for the stored capabilities. Duration estimates read these rather
        /// than the capabilities passed to the public estimate methods.
        /// </summary>
        internal DeviceCapabilities GetDeviceCapabilities() => _deviceCapab;
        internal void SetDeviceCapabilities(DeviceCapabilities caps) => _deviceCapab = caps;
        /// <summary>
        /// Filled only by subclasses (protected setter). Its override flags decide which TDD/USE_*
        /// keys SerializeTechniqueSpecific writes, and DeSerializeTechniqueSpecific pushes each
        /// parsed override into it.
        /// </summary>
        public ImpedimetricIterationMethodBase IterationMethodOverrides { get; protected set; }

        /// <summary>
        /// Gets/sets the step fixed frequency.
        /// </summary>
        public float FixedFrequency
        {
            get { return this._FixedFrequency; }
            set
            {
                // Used when FreqType is Fixed, as the single entry of Freqs, and by
                // GetResponseTime and DefaultBandwidth in place of MaxFrequency.
                this.SetField(ref this._FixedFrequency, value, () => FixedFrequency);
            }
        }
        /// <summary>
        /// Gets/sets the scan maximal frequency.
        /// </summary>
        public virtual float MaxFrequency
        {
            get { return this._frequencyMax; }
            set { this.SetField(ref this._frequencyMax, value, () => MaxFrequency); }
        }

        /// <summary>
        /// Upper limit on equilibration time in seconds, default 5. GetDurationAtFrequency caps its
        /// equilibration estimate here, and non-MethodScript validation requires it to be at least
        /// one period of the lowest frequency.
        /// </summary>
        public float MaxEqTime
        {
            get { return this._eqTime; }
            set { SetField(ref this._eqTime, value, () => MaxEqTime); }
        }
        /// <summary>
        /// Gets/sets the scan minimal frequency.
        /// </summary>
        public virtual float MinFrequency
        {
            get { return this._frequencyMin; }
            set { this.SetField(ref this._frequencyMin, value, () => MinFrequency); }
        }
        /// <summary>
        /// Gets/sets the number of frequencies.
        /// </summary>
        public virtual int nFrequencies
        {
            get { return this._nFrequencies; }
            set { this.SetField(ref this._nFrequencies, value, () => nFrequencies); }
        }
        /// <summary>
        /// Forces the highest harmonic stability filter
        /// </summary>
        public bool ForceMaxHStabFilter
        {
            get { return this._ForceMaxHStabFilter; }
            set
            {
                // The field is stored first, then the override set is updated. This runs on every
                // assignment, even when the value is unchanged.
                this.SetField(ref this._ForceMaxHStabFilter, value, () => ForceMaxHStabFilter);
                // True sets the HSTABByte override to 1. False clears only the HSTABByte bit from
                // the Overrides flags, so TDD_HSTAB is no longer serialized; any value stored for
                // it is left untouched.
                if (this._ForceMaxHStabFilter)
                    this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.HSTABByte, 1);
                else
                    this.IterationMethodOverrides.Overrides &= ~ImpedimetricIterationMethodBase.EnumOverrides.HSTABByte;
            }
        }
        /// <summary>
        /// Stored and round-tripped under the ShowTDDMS key; this class does not otherwise act on
        /// it.
        /// </summary>
        public virtual bool ShowTDDMS
        {
            get { return _showTDDMS; }
            set { SetField(ref _showTDDMS, value, () => ShowTDDMS); }
        }

        #region Measurement properties
        /// <summary>
        /// The number of datapoints, based on the <see cref="ImpedimetricMethodBase.ScanType"/>, <see cref="ImpedimetricMethodBase.IntervalTime"/>, <see cref="ImpedimetricMethodBase.RunTime"/> and <see cref="ImpedimetricMethodBase.FreqType"/>.<br/>
        /// When <see cref="ImpedimetricMethodBase.ScanType"/> is <see cref="enumScanType.TimeScan"/>, then <see cref="ImpedimetricMethodBase.IntervalTime"/> is the time between the start or end of scans, and the number of datapoints in the scan is <see cref="ImpedimetricMethodBase.nFrequencies"/>.
        /// Unless the FreqType of the timescan is set to Fixed in which case the number of datapoints is equal to the number of timescans.
        /// </summary>
        public override int nPoints
        {
            // Example for TimeScan with FreqType Scan: RunTime 100 and IntervalTime 30 give
            // ceil(3.33) = 4 scans, times 41 frequencies = 164 points. With FreqType Fixed the
            // same times give 4 points.
            get
            {
                switch (ScanType)
                {
                    case enumScanType.PGScan:
                        return GetNPointsPGScan();
                    case enumScanType.TimeScan:
                        // If IntervalTime is zero or negative, the Fixed branch does not return.
                        // Control falls through to the check below, which returns 0.
                        if (FreqType == enumFrequencyType.Fixed)
                        {
                            if (IntervalTime > 0)
                                return Convert.ToInt32(Math.Ceiling(RunTime / IntervalTime));
                        }

                        if (IntervalTime > 0)
                            return Convert.ToInt32(nFrequencies * Math.Ceiling(RunTime / IntervalTime));
                        else
                            return 0;
                    case enumScanType.Fixed:
                        // A single fixed-frequency measurement is one point; a fixed scan gives
                        // one point per frequency.
                        return FreqType == enumFrequencyType.Fixed ? 1 : nFrequencies;
                }

                // Reached only for a ScanType value outside the three handled cases.
                return 0;
            }
        }

        /// <inheritdoc/>
        public override int GetNPoints(DeviceCapabilities capabilities) => nPoints;

        /// <summary>
        /// Returns the number of timescans, based on the <see cref="ImpedimetricMethodBase.ScanType"/>, <see cref="ImpedimetricMethodBase.IntervalTime"/> and <see cref="ImpedimetricMethodBase.RunTime"/>.<br/>
        /// When <see cref="ImpedimetricMethodBase.ScanType"/> is <see cref="enumScanType.TimeScan"/>, then <see cref="ImpedimetricMethodBase.IntervalTime"/> is the time between the start or end of scans, and the number of datapoints in the scan is <see cref="ImpedimetricMethodBase.nFrequencies"/>.
        /// </summary>
        public int NScans
        {
            // Unlike nPoints, this count accounts for how long one pass takes and truncates
            // instead of rounding up, so the two can disagree.
            get
            {
                switch (ScanType)
                {
                    case enumScanType.PGScan:
                        return GetNScansPGScan();
                    case enumScanType.TimeScan:
                        float tsl = this.IntervalTime;

                        // The interval is raised to at least the estimated duration of one pass,
                        // since a scan cannot restart before the previous one ends. Example:
                        // RunTime 100, IntervalTime 30 and a 45 s pass give tsl = 45, so
                        // (int)(100/45) = 2 scans, while nPoints still counts ceil(100/30) = 4
                        // scans.
                        if (tsl < this.GetSingleFrequencyDuration())
                            tsl = this.GetSingleFrequencyDuration();

                        // Math.Abs guards against a negative RunTime; a zero or negative interval
                        // after clamping yields 0 scans.
                        if (tsl > 0)
                            return (int)Math.Abs(this.RunTime / tsl);
                        else
                            return 0;
                    case enumScanType.Fixed:
                        return 1;
                }

                return 0;

            }
        }

        /// <summary>
        /// Lays the frequencies out over 10 rows, filled one column at a time: entry k goes into
        /// row (k−1) mod 10. With 12 frequencies, row 0 holds entries 1 and 11, row 1 holds 2 and
        /// 12, and rows 2 to 9 hold one each.
        /// </summary>
        public string GetFreqsListAsString()
        {
            int idx = 0, nn = 1;
            // All ten rows start null. Appending to null works in C#, and an untouched row becomes
            // an empty line in the result.
            string[] s = new string[10];
            Hertz h = new Hertz();
            foreach (float f in this.Freqs)
            {
                // Argument 0 is the formatted frequency string and argument 1 the 1-based counter.
                // The custom format on a string argument has no effect.
                string nnstr = String.Format("{0:000}): {1} ", h.Format(f), nn);
                // Each entry is padded to at least 10 characters and followed by "; ".
                s[idx] += nnstr.PadRight(10, ' ') + "; ";
                idx++;
                if (idx == 10) idx = 0;
                nn++;
            }
            string ret = string.Empty;
            // Rows are joined with CRLF, always ten lines, including a trailing line break after
            // the last row.
            foreach (string s1 in s) ret += s1 + "\r\n";
            return ret;
        }

        /// <summary>
        /// Returns one formatted string per entry of Freqs. A null from Format becomes an empty
        /// string, so the list length always matches Freqs.
        /// </summary>
        public List<string> GetFreqsListString()
        {
            List<String> retList = new List<String>();
            int freqidx = 1;
            var h = new Hertz();
            foreach (float f in this.Freqs)
            {
                String str = h.Format(f) ?? string.Empty;
                retList.Add(str);
                freqidx++;
            }

            return retList;
        }

        /// <summary>
        /// Computed on every read from the current settings. Only the Custom branch returns a
        /// stored list; the others build a new list each time.
        /// </summary>
        public List<double> Freqs
        {
            get
            {
                // Any non-Scan FreqType, and any Scan mode not matched below, falls through to a
                // one-element list holding FixedFrequency.
                if (FreqType == enumFrequencyType.Scan)
                {
                    List<double> freqs = new List<double>();
                    switch (FrequencyMode)
                    {
                        // Points are evenly spaced in log10 and run from MaxFrequency down to
                        // MinFrequency. Example: min 10, max 1000 and 3 steps give 1000, 100, 10.
                        case EnumFrequencyMode.Logarithmic:
                            double lfmin = Math.Log10(MinFrequency);
                            double lfmax = Math.Log10(MaxFrequency);
                            for (int i = 0; i < this.nFrequencies; i++)
                                freqs.Add(Math.Pow(10.0, lfmax - i * (lfmax - lfmin) / (nFrequencies - 1)));
                            return freqs;
                        case EnumFrequencyMode.Linear:
                            // Evenly spaced and also descending. Example: min 100, max 500 and 5
                            // steps give a step of 100, so 500, 400, 300, 200, 100.
                            double step = (MaxFrequency - MinFrequency) / (nFrequencies - 1);
                            for (int i = 0; i < this.nFrequencies; i++)
                                freqs.Add(MaxFrequency - i * step);
                            return freqs;
                        case EnumFrequencyMode.Custom:
                            // Reading the list resizes CustomFreqs in place to exactly
                            // nFrequencies, padding with 0.0 Hz entries or dropping the tail. Any
                            // read in Custom mode therefore changes the stored list.
                            if (nFrequencies > CustomFreqs.Count)
                            {
                                // Padded entries are 0.0, which ValidateCustomFrequencies reports
                                // as below the minimum whenever min is positive.
                                for (int i = CustomFreqs.Count; i < nFrequencies; i++)
                                    CustomFreqs.Add(0.0);
                            }
                            else if (nFrequencies < CustomFreqs.Count)
                            {
                                int n = CustomFreqs.Count;
                                // Keeps the first nFrequencies entries and removes the rest.
                                // Example: 8 stored entries with nFrequencies 5 removes entries 6
                                // to 8.
                                CustomFreqs.RemoveRange(nFrequencies, n - nFrequencies);
                            }
                            // Returns the internal list object itself, so changes to the result
                            // change CustomFreqs.
                            return CustomFreqs;
                    }
                }
                return new List<double>() { FixedFrequency };
            }
        }
        /// <summary>
        /// The setter copies each element into a new list, so later edits to the caller's list have
        /// no effect here. The getter, by contrast, hands out the internal list.
        /// </summary>
        public List<double> CustomFreqs
        {
            get { return this._customFrequencies; }
            set
            {
                double lastfreq = default(double);
                // The previous list is replaced, not cleared, so a list obtained earlier from the
                // getter no longer tracks this property.
                _customFrequencies = new List<double>();
                foreach (double f in value)
                {
                    lastfreq = f;
                    _customFrequencies.Add(lastfreq);
                }
            }
        }
        /// <summary>
        /// Gets/sets the sampling time in s.
        /// </summary>
        public float SamplingTime
        {
            // The setter stores the same value into both sampling-time fields, without any unit
            // conversion between them.
            get { return this._samplingTime; }
            set
            {
                // SetField is called for both backing fields, so both properties are updated from
                // this one assignment.
                this.SetField(ref this._samplingTime, value, () => SamplingTime);
                this.SetField(ref this._samplingTimeMS, value, () => SamplingTimeMS);
            }
        }
        /// <summary>
        /// The requested sampling time in ms.
        /// </summary>
        public virtual float SamplingTimeMS
        {
            // The setter is identical to SamplingTime's, so assigning either property keeps the
            // two equal. Only deserialization, which writes the backing fields directly, can leave
            // them different.
            get { return this._samplingTimeMS; }
            set
            {
                this.SetField(ref this._samplingTime, value, () => SamplingTime);
                this.SetField(ref this._samplingTimeMS, value, () => SamplingTimeMS);
            }
        }
        /// <summary>
        /// Specifies the type of frequency. When <see cref="ImpedimetricMethodBase.ScanType"/> is <see cref="enumScanType.TimeScan"/>, the default is <see cref="enumFrequencyType.Fixed"/>.
        /// When <see cref="ImpedimetricMethodBase.ScanType"/> is <see cref="enumScanType.Fixed"/> or <see cref="enumScanType.PGScan"/>, the default is <see cref="enumFrequencyType.Scan"/>. 
        /// </summary>
        public virtual enumFrequencyType FreqType
        {
            // The backing field starts at the enum's default value; the constructor then sets it
            // to Scan.
            get { return this._freqType; }
            set { this.SetField(ref this._freqType, value, () => FreqType); }
        }
        /// <summary>
        /// Get or set the frequency mode.
        /// </summary>
        public EnumFrequencyMode FrequencyMode
        {
            // Selects the spacing of Freqs. The default is Logarithmic.
            get { return _frequencyMode; }
            set { SetField(ref _frequencyMode, value, () => FrequencyMode); }
        }
        /// <summary>
        /// Gets/sets whether to equilibrate between the frequencies in the frequency scan
        /// </summary>
        public bool PretreatEachFreqMeas
        {
            // Serialized under the PreconEachFreq key.
            get { return this._pretreatEachFreqMeas; }
            set { this.SetField(ref this._pretreatEachFreqMeas, value, () => PretreatEachFreqMeas); }
        }
        /// <summary>
        /// Gets/sets whether to equilibrate between the scans
        /// </summary>
        public bool PretreatEachScan
        {
            // Adds one pretreatment period per scan in the PGScan duration estimate.
            get { return this._pretreatEachScan; }
            set { this.SetField(ref this._pretreatEachScan, value, () => PretreatEachScan); }
        }
        #endregion

        /// <summary>
        /// Used by nPoints when ScanType is PGScan.
        /// </summary>
        protected abstract int GetNPointsPGScan();

        /// <summary>
        /// Used by NScans when ScanType is PGScan, and through NScans by the PGScan duration
        /// estimate.
        /// </summary>
        protected abstract int GetNScansPGScan();

        /// <summary>
        /// Gets/sets the scan type.
        /// </summary>
        public abstract enumScanType ScanType { get; set; }
        #region Private Variables

        /// <summary>
        /// Default fixed frequency of 1000 Hz. It is used whenever FreqType is not Scan.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private float _FixedFrequency = 1000;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private float _frequencyMax;
        /// <summary>
        /// Backing field for MaxEqTime, default 5 s.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private float _eqTime = 5.0f;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        
        private float _frequencyMin;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private int _nFrequencies;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private bool _ForceMaxHStabFilter = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private bool _showTDDMS = false;
        /// <summary>
        /// Stays null until the CustomFreqs setter runs. SerializeTechniqueSpecific writes the list
        /// only when it is non-null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private List<double> _customFrequencies = null;
        /// <summary>
        /// Backing fields for the two sampling times. They start at different values (0.5 and 0.05)
        /// and only become equal once either setter runs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private float _samplingTime = 0.5f;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private float _samplingTimeMS = 0.05f;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private enumFrequencyType _freqType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private EnumFrequencyMode _frequencyMode = EnumFrequencyMode.Logarithmic;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private bool _pretreatEachFreqMeas = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]//important, else expanding this object -> device class -> eventually tries to expand a method ending in eternal loop
        private bool _pretreatEachScan = false;

        #endregion
        #region Validation
        /// <inheritdoc/>
        public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities)
        {
            // A type test, so subclasses of either capabilities class also count as supporting
            // device storage.
            return deviceCapabilities is MethodScriptDeviceCapabilities || deviceCapabilities is DefaultCapabilities;
        }

        /// <summary>
        /// Adds at most four errors to the caller's list: frequencies above max, below min,
        /// duplicates, and a list that is not decreasing when autoranging is on. An empty list adds
        /// none.
        /// </summary>
        protected void ValidateCustomFrequencies(float min, float max, List<MethodError> errors)
        {
            // Each bound flag accumulates with OR, so a single offending entry is enough to report
            // it.
            bool exceedsMax = false, lessMin = false;
            bool increasing = true;
            // Starting from the first entry means the first comparison is never a rise. An empty
            // list gives 0 here, but the loop then never runs.
            double lastfreq = CustomFreqs.FirstOrDefault();
            foreach (double f in CustomFreqs)
            {
                exceedsMax |= f > max;
                lessMin |= f < min;
                // The flag named increasing starts true and turns false at the first entry larger
                // than its predecessor. Example: 1000, 100, 200 clears it at 200. Equal neighbours
                // do not clear it; the duplicate check below catches those.
                if (f > lastfreq && increasing)
                    increasing = false;
                lastfreq = f;
            }

            // Duplicates are found by exact double equality, so values that differ only by
            // rounding are not reported.
            bool hasDuplicates = CustomFreqs.Distinct().Count() != CustomFreqs.Count;

            if (exceedsMax)
                errors.Add(new MethodError($"No frequency in the list should exceed the maximum frequency of {max} Hz", enumTechniqueParameter.None, true));
            if (lessMin)
                errors.Add(new MethodError($"No frequency in the list should be less than the maximum frequency of {min} Hz", enumTechniqueParameter.None, false));
            if (hasDuplicates)
                errors.Add(new MethodError("There are duplicates in the custom frequency list.", enumTechniqueParameter.None, true));
            // The ordering check only matters when autoranging is enabled.
            if (!increasing && Ranging.Autoranging)
                errors.Add(new MethodError("For autoranging, the custom frequency list needs to be strictly decreasing. Alternatively, you may turn off autoranging.", enumTechniqueParameter.None, false));
        }

        /// <summary>
        /// Checks are chosen by device type. Fast-impedance devices get a minimum on
        /// SamplingTimeMS. Devices that are neither fast-impedance nor MethodScript get the
        /// sampling-time, equilibration and filter checks. MethodScript devices without fast
        /// impedance get no checks here.
        /// </summary>
        protected void ValidateAdvancedParameters(DeviceCapabilities capab, List<MethodError> errors, double minFreq)
        {
            if (capab.SupportsFastImpedance())
            {
                // FastImpedance and FastImpedanceGstat are exempt. For the rest, 0.005 in the ms
                // property is the 5 µs named in the message.
                if (!(this is FastImpedance) && !(this is FastImpedanceGstat) && this.SamplingTimeMS < 0.005)
                    errors.Add(new MethodError($"The sampling time for fast impedance measurements cannot be less than 5 µs.", enumTechniqueParameter.SamplingTime, false));
            }
            else
            {
                // Any capabilities type other than MethodScriptDeviceCapabilities takes this
                // branch.
                bool isPS3 = !(capab is MethodScriptDeviceCapabilities);
                if (isPS3)
                {
                    // This checks the seconds property, while the fast-impedance branch checks
                    // SamplingTimeMS.
                    if (this.SamplingTime < 0.1)
                        errors.Add(new MethodError($"The sampling time must be at least 0.1 s.", enumTechniqueParameter.SamplingTime, false));

                    // Equilibration must cover at least one period of the lowest frequency.
                    // Example: minFreq 5 Hz needs 0.2 s, which the default 5 s passes; minFreq 0.1
                    // Hz needs 10 s, so the default fails.
                    if (this.MaxEqTime < (1 / minFreq))
                        errors.Add(new MethodError($"The equilibration time must be at minimum the equilibration time of the lowest frequency: {1 / minFreq:0.###} s", enumTechniqueParameter.MaxEqTime, false));

                    // Reported whenever the filter is forced, since the message warns that it
                    // slows the measurement.
                    if (ForceMaxHStabFilter)
                        errors.Add(new MethodError("The highest harmonic stability filter slows down the measurement significantly.", enumTechniqueParameter.None, false));
                }
            }
        }

        /// <summary>
        /// Hardware synchronisation is never offered for these techniques, whatever the device.
        /// </summary>
        public override bool SupportsHWSync(DeviceCapabilities capabilities) => false;

        /// <summary>Frequencies measured per second over the estimated duration.</summary>
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // Uses the given capabilities, or the stored ones when none are passed. Example: 41
            // points over an estimated 82 s give 0.5 points per second.
            float duration = GetMinimumEstimatedMeasurementDuration(capabilities ?? GetDeviceCapabilities());
            // An estimate of zero or less gives 0 instead of dividing by it.
            return duration > 0 ? nPoints / duration : 0f;
        }

        /// <summary>One period of the highest frequency applied.</summary>
        protected override float GetResponseTime(DeviceCapabilities capabilities) =>
            1f / (FreqType == enumFrequencyType.Scan ? MaxFrequency : FixedFrequency);
        #endregion
        #region Serialization
        // Keys of the technique-specific lines in the method file.
        private const string Ei_EIScanType = "EIScanType";
        /// <summary>
        /// The same constants are used for writing and reading, so renaming a string breaks the
        /// loading of existing files. Some keys do not match the value they carry: EquilTime holds
        /// SamplingTime, TDD_nAC holds tIntac and TDD_tiAC holds nPointsac.
        /// </summary>
        private const string Ei_EquilTime = "EquilTime";
        private const string Ei_MaxeqTime = "MaxeqTime";
        private const string Ei_PreconEachFreq = "PreconEachFreq";
        private const string Ei_ShowTDDMS = "ShowTDDMS";
        private const string Ei_TDD_AC_FILTER_BYTE = "TDD_AC_FILTER_BYTE";
        private const string Ei_TDD_ADCFILTER_BYTE = "TDD_ADCFILTER_BYTE";
        private const string Ei_TDD_DACFILTER_BYTE = "TDD_DACFILTER_BYTE";
        private const string Ei_TDD_HSTAB = "TDD_HSTAB";
        private const string Ei_TDD_MADC = "TDD_MADC";
        private const string Ei_TDD_MAXNEQ = "TDD_MAXNEQ";
        private const string Ei_TDD_MAXPGAGAIN = "TDD_MAXPGAGAIN";
        private const string Ei_TDD_MAXSAMPLERATE_BYTE = "TDD_MAXSAMPLERATE_BYTE";
        private const string Ei_TDD_MINNSINE = "TDD_MINNSINE";
        private const string Ei_TDD_NADC = "TDD_NADC";
        private const string Ei_TDD_NEQSTART = "TDD_NEQSTART";
        private const string Ei_TDD_PGAGAIN = "TDD_PGAGAIN";
        private const string Ei_TDD_PGAOFFSET = "TDD_PGAOFFSET";
        private const string Ei_TDD_tiAC = "TDD_tiAC";
        private const string Ei_USE_EXTERN_AD = "USE_EXTERN_AD";
        private const string Ei_USE_FORCE_MAX_HSTAB = "USE_FORCE_MAX_HSTAB";
        private const string Ei_USE_MANUAL_FILTERS_A_ISAC = "USE_MANUAL_FILTERS_A_ISAC";
        private const string Ei_USE_MANUAL_FILTERS_C = "USE_MANUAL_FILTERS_C";
        private const string Ei_USE_MANUAL_FILTERS_CELL = "USE_MANUAL_FILTERS_CELL";
        private const string Ei_USE_MANUAL_FILTERS_CHANNEL = "USE_MANUAL_FILTERS_CHANNEL";
        private const string Ei__EICustomFreqs = "EICustomFreqs";
        private const string Ei__EIFreqConst = "EIFreqConst";
        private const string Ei__EIFreqMode = "EIFreqMode";
        private const string Ei__EIFreqType = "EIFreqType";
        private const string Ei__EISamplingInterval = "EISamplingInterval";
        private const string Ei__TDD_nAC = "TDD_nAC";
        private const string Ei___EIFreqMax = "EIFreqMax";
        private const string Ei___EIFreqMin = "EIFreqMin";
        private const string Ei___EISteps = "EISteps";

        public override void SerializeTechniqueSpecific(TextWriter tw)
        {
            // A tagged header line comes first. After it the scan, frequency, timing and flag
            // values are always written, then only the overrides whose flags are set, and finally
            // the base class's lines.
            ValueTextHelper.WriteTagged(tw, "Scan type");
            ValueTextHelper.WriteNamedInt(tw, Ei_EIScanType, (int)this.ScanType);

            ValueTextHelper.WriteNamedInt(tw, Ei__EIFreqType, (int)this.FreqType);

            ValueTextHelper.WriteNamedFloat(tw, Ei__EIFreqConst, this.FixedFrequency);

            ValueTextHelper.WriteNamedInt(tw, Ei__EIFreqMode, (int)this.FrequencyMode);

            ValueTextHelper.WriteNamedInt(tw, Ei___EISteps, this.nFrequencies);

            ValueTextHelper.WriteNamedFloat(tw, Ei___EIFreqMin, this.MinFrequency);

            ValueTextHelper.WriteNamedFloat(tw, Ei___EIFreqMax, this.MaxFrequency);

            // Nothing is written when the custom list was never assigned, so loading such a file
            // leaves CustomFreqs null.
            if (this.CustomFreqs != null)
            {
                ValueTextHelper.WriteNamedDoubleList(tw, Ei__EICustomFreqs, this.CustomFreqs);
            }

            ValueTextHelper.WriteNamedFloat(tw, Ei_EquilTime, this.SamplingTime);

            ValueTextHelper.WriteNamedFloat(tw, Ei__EISamplingInterval, this.SamplingTimeMS);

            ValueTextHelper.WriteNamedFloat(tw, Ei_MaxeqTime, this.MaxEqTime);

            ValueTextHelper.WriteNamedBool(tw, Ei_PreconEachFreq, this.PretreatEachFreqMeas);

            ValueTextHelper.WriteNamedBool(tw, Ei_ShowTDDMS, this.ShowTDDMS);

            // Each override key below is written only when IsOverridden reports its flag as set. A
            // cleared flag drops the key even if a value is stored.
            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.FilterCF))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_USE_MANUAL_FILTERS_C, (int)this.IterationMethodOverrides.FilterCF);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.HSTAB))
            {
                ValueTextHelper.WriteNamedBool(tw, Ei_USE_FORCE_MAX_HSTAB, this.IterationMethodOverrides.HSTAB);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.HSTABByte))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_HSTAB, (int)this.IterationMethodOverrides.HSTABByte);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.AcCoupled))
            {
                ValueTextHelper.WriteNamedBool(tw, Ei_USE_MANUAL_FILTERS_A_ISAC, this.IterationMethodOverrides.AcCoupled);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.FilterAC))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_AC_FILTER_BYTE, (int)this.IterationMethodOverrides.FilterAc);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAgain))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_PGAGAIN, (int)this.IterationMethodOverrides.PGAgain);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAoffset))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_PGAOFFSET, this.IterationMethodOverrides.PGAoffset);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.tIntac))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei__TDD_nAC, this.IterationMethodOverrides.tIntac);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.nPointsac))
            {
                // Written as an int but read back with ParseFloat, so any fractional part is lost
                // on saving.
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_tiAC, (int)this.IterationMethodOverrides.nPointsac);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.Nadc))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_NADC, (int)this.IterationMethodOverrides.Nadc);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.MDAC))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_MADC, (int)this.IterationMethodOverrides.MDAC);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.Neqstart))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_NEQSTART, (int)this.IterationMethodOverrides.Neqstart);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.NumMeasurementSines))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_MINNSINE, (int)this.IterationMethodOverrides.NumMeasurementSines);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.NumEquilibrationSines))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_MAXNEQ, (int)this.IterationMethodOverrides.NumEquilibrationSines);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.Channel))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_USE_MANUAL_FILTERS_CHANNEL, (int)this.IterationMethodOverrides.Channel);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.Celltype))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_USE_MANUAL_FILTERS_CELL, (int)this.IterationMethodOverrides.Celltype);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.ADC))
            {
                ValueTextHelper.WriteNamedBool(tw, Ei_USE_EXTERN_AD, this.IterationMethodOverrides.UseExternalAD);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.MaxPGAgain))
            {
                // The value comes from the MaxPGAgain field, not from the override set, though the
                // override flag decides whether it is written.
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_MAXPGAGAIN, this.MaxPGAgain);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.FilterDAC))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_DACFILTER_BYTE, (int)this.IterationMethodOverrides.FilterDAC);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.FilterADC))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_ADCFILTER_BYTE, (int)this.IterationMethodOverrides.FilterADC);
            }

            if (this.IterationMethodOverrides.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.MaxSamplingRate))
            {
                ValueTextHelper.WriteNamedInt(tw, Ei_TDD_MAXSAMPLERATE_BYTE, (int)this.IterationMethodOverrides.MaxSamplingRate);
            }

            // Base-class lines follow all technique-specific lines in the same writer.
            base.SerializeTechniqueSpecific(tw);
        }


        /// <summary>
        /// Deserialize the contents as stored in the method file
        /// </summary>
        /// <param name="contents"></param>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            //This function handles the deserialization of the measurement specific parts of the method, the constructor has already defined the start situation.
            string key = string.Empty, value = string.Empty;
            // Reads one line at a time until Peek returns -1 at the end of the text.
            var sr = new StringReader(contents);

            while (sr.Peek() > -1)
            {
                // SplitKeyValue fills key and value by reference; the switch then acts on the key.
                // Keys not listed are skipped here, and lines are applied in file order.
                ValueTextHelper.SplitKeyValue(sr.ReadLine(), ref key, ref value);
                switch (key)
                {
                    case Ei_EIScanType:
                        this.ScanType = (enumScanType)ValueTextHelper.ParseInt(value);
                        break;
                    case Ei__EIFreqType:
                        this.FreqType = (enumFrequencyType)ValueTextHelper.ParseInt(value);
                        break;
                    case Ei__EIFreqConst:
                        this.FixedFrequency = ValueTextHelper.ParseFloat(value);
                        break;
                    case Ei__EIFreqMode:
                        this.FrequencyMode = (EnumFrequencyMode)ValueTextHelper.ParseInt(value);
                        break;
                    case Ei___EISteps:
                        this.nFrequencies = ValueTextHelper.ParseInt(value);
                        break;
                    case Ei___EIFreqMin:
                        this.MinFrequency = ValueTextHelper.ParseFloat(value);
                        break;
                    case Ei___EIFreqMax:
                        this.MaxFrequency = ValueTextHelper.ParseFloat(value);
                        break;
                    case Ei__EICustomFreqs:
                        this.CustomFreqs = ValueTextHelper.ParseDoubleList(value);
                        break;
                    case Ei_EquilTime:
                        // These write the backing fields directly, bypassing the setters that copy
                        // each value into both fields. The two sampling times are therefore
                        // restored independently, exactly as saved.
                        _samplingTime = ValueTextHelper.ParseFloat(value);
                        break;
                    case Ei__EISamplingInterval:
                        _samplingTimeMS = ValueTextHelper.ParseFloat(value);
                        break;
                    case Ei_MaxeqTime:
                        this.MaxEqTime = ValueTextHelper.ParseFloat(value);
                        break;
                    case Ei_PreconEachFreq:
                        this.PretreatEachFreqMeas = ValueTextHelper.ParseBool(value);
                        break;
                    case Ei_ShowTDDMS:
                        this.ShowTDDMS = ValueTextHelper.ParseBool(value);
                        break;
                    case Ei_USE_MANUAL_FILTERS_C:
                        // Each override key passes its parsed value through OverrideValue, the
                        // same call ForceMaxHStabFilter uses to switch an override on.
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.FilterCF, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_USE_FORCE_MAX_HSTAB:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.HSTAB, ValueTextHelper.ParseBool(value));
                        break;
                    case Ei_TDD_HSTAB:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.HSTABByte, ValueTextHelper.ParseByte(value));
                        break;
                    case Ei_USE_MANUAL_FILTERS_A_ISAC:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.AcCoupled, ValueTextHelper.ParseBool(value));
                        break;
                    case Ei_TDD_AC_FILTER_BYTE:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.FilterAC, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_PGAGAIN:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.PGAgain, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_PGAOFFSET:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.PGAoffset, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei__TDD_nAC:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.tIntac, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_tiAC:
                        // Parsed as a float even though SerializeTechniqueSpecific writes an int
                        // for this key.
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.nPointsac, ValueTextHelper.ParseFloat(value));
                        break;
                    case Ei_TDD_NADC:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.Nadc, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_MADC:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.MDAC, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_NEQSTART:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.Neqstart, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_MINNSINE:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.NumMeasurementSines, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_MAXNEQ:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.NumEquilibrationSines, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_USE_MANUAL_FILTERS_CHANNEL:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.Channel, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_USE_MANUAL_FILTERS_CELL:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.Celltype, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_USE_EXTERN_AD:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.ADC, ValueTextHelper.ParseBool(value));
                        break;
                    case Ei_TDD_MAXPGAGAIN:
                        // Both the override and the public field are set, because serialization
                        // writes the field back out under this key.
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.MaxPGAgain, ValueTextHelper.ParseInt(value));
                        this.MaxPGAgain = ValueTextHelper.ParseInt(value);
                        break;
                    case Ei_TDD_DACFILTER_BYTE:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.FilterDAC, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_ADCFILTER_BYTE:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.FilterADC, ValueTextHelper.ParseInt(value));
                        break;
                    case Ei_TDD_MAXSAMPLERATE_BYTE:
                        this.IterationMethodOverrides.OverrideValue(ImpedimetricIterationMethodBase.EnumOverrides.MaxSamplingRate, ValueTextHelper.ParseInt(value));
                        break;
                }

            }
            // The base class receives the full contents again and picks out its own keys, so each
            // level ignores lines that belong to the other.
            base.DeSerializeTechniqueSpecific(contents);
        }
        #endregion

        #region Overrides

        internal override void ResolvePGStatMode(EmStatPicoCapabilities capabilities, ref MethodScript.PGStatModes mode, bool option)
        {
            // Always selects HighSpeed; the capabilities and the option argument do not affect the
            // result.
            mode = MethodScript.PGStatModes.HighSpeed;
        }
        /// <summary>
        /// Per-pass durations come from GetSingleFrequencyDuration, which reads the stored
        /// capabilities rather than capab. A ScanType outside the three cases gives 0.
        /// </summary>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            float time = 0.0f;

            switch (this.ScanType)
            {
                case enumScanType.PGScan:
                    // No leading pretreatment is added here. Pretreatment counts only when
                    // PretreatEachScan is set, once per scan. Example: 3 scans of 20 s each with a
                    // 10 s pretreatment give 60 + 30 = 90 s.
                    time = GetSingleFrequencyDuration() * this.NScans;

                    if (PretreatEachScan)
                        time += PretreatmentDuration * NScans;

                    break;
                case enumScanType.TimeScan:
                    // The time-scan duration is fixed by RunTime, plus one pretreatment at the
                    // start.
                    time = PretreatmentDuration + RunTime;
                    break;
                case enumScanType.Fixed:
                    // Example: a 10 s pretreatment and a 30 s pass give 40 s.
                    time = PretreatmentDuration + (GetSingleFrequencyDuration());
                    break;
            }

            return time;
        }


        internal float GetSingleFrequencyDuration()
        {
            // Despite the name, with FreqType Scan this returns the estimate for one whole pass
            // over all frequencies. NScans and the duration estimates rely on that meaning.
            float ret = 0f;
            switch (this.FreqType)
            {
                case enumFrequencyType.Fixed:
                    // Depends on the stored capabilities having been set. The constructor provides
                    // a default, and SetDeviceCapabilities can replace it.
                    ret += GetDeviceCapabilities().GetEstimatedFrequencyDuration(this.FixedFrequency, this);
                    break;
                case enumFrequencyType.Scan:
                    ret += GetDeviceCapabilities().GetEstimatedFrequencyScanDuration(this);
                    break;

            }
            // Any other FreqType leaves the result at 0.
            return ret;
        }
        public override float GetMaximumEstimatedMeasurementDuration(DeviceCapabilities capab, bool withLevelStageOverhead = false)
        {
            // Scales the minimum estimate by MultiplexCycles; withLevelStageOverhead has no effect
            // here.
            return GetMinimumEstimatedMeasurementDuration(capab) * MultiplexCycles;
        }

        internal float GetDurationAtFrequency(float frequency, DeviceCapabilities caps)
        {
            float ret = 0f;
            // The device type is read from caps, while the wireless check further down reads the
            // stored capabilities.
            bool isPico = caps is EmStatPicoCapabilities;
            if (isPico)
            {
                switch (FreqType)
                {
                    case enumFrequencyType.Fixed:
                        // On this device the estimate comes from the capabilities and depends on
                        // FreqType and FixedFrequency rather than on the frequency argument.
                        ret = caps.GetEstimatedFrequencyDuration(FixedFrequency, this);
                        break;
                    case enumFrequencyType.Scan:
                        ret = caps.GetEstimatedFrequencyScanDuration(this);
                        break;
                }
            }
            else
            {
                // Otherwise the estimate is built up from equilibration time, measurement time and
                // transfer overhead. The point count and sine count come from the iteration base
                // class using the local EIS settings.
                int nPoints = ImpedimetricIterationMethodBase.GetNPoints(_eisSettings.GetSamplingRate(frequency), frequency, _eisSettings.MinPointsac, _eisSettings.MaxPointsac);
                int nsines = ImpedimetricIterationMethodBase.GetNumMeasurementSines(SamplingTime, frequency);
                // Equilibration uses one fifth of the measurement sines, clamped to the settings'
                // minimum and maximum. Integer division means 14 sines give 2.
                int neq = nsines / 5;
                if (neq < _eisSettings.MinEquilSines)
                    neq = _eisSettings.MinEquilSines;
                if (neq > _eisSettings.MaxEquilSines)
                    neq = _eisSettings.MaxEquilSines;

                // tpsin is one period in seconds; a zero frequency gives 0, so no division by zero
                // occurs.
                float tpsin = frequency != 0 ? 1 / frequency : 0;
                float equiltime = neq * tpsin;

                // Example: 2 equilibration sines at 5 Hz take 0.4 s, which is kept since it is
                // under the default 5 s MaxEqTime. At 0.1 Hz the same 2 sines take 20 s, which is
                // capped to 5 s.
                ret += equiltime < MaxEqTime ? equiltime : MaxEqTime;

                // When one period is shorter than SamplingTime, the measurement time is taken as
                // SamplingTime. Otherwise it is the whole number of sines times the period.
                // Example: 5 Hz with SamplingTime 0.5 adds 0.5 s.
                if (tpsin < SamplingTime)
                    ret += SamplingTime;
                else
                    ret += nsines * tpsin;

                if (GetDeviceCapabilities().IsWireless)
                {
                    // Transfer overhead per point plus a fixed amount. For wireless this is 0.52
                    // ms per point plus 0.458 s, so 100 points add 0.052 + 0.458 = 0.51 s.
                    ret += nPoints * 0.00052f;
                    ret += 0.458f;
                }
                else
                {
                    // The wired overhead is 0.5 µs per point plus 0.36 s, so 1000 points add
                    // 0.0005 + 0.36 ≈ 0.3605 s.
                    ret += nPoints * 5e-07f;
                    ret += 0.36f;
                }
            }


            return ret;
        }

        /// <summary>
        /// Ten times the highest frequency applied, so the default scan up to 50000 Hz gives
        /// 500000.
        /// </summary>
        protected override float DefaultBandwidth => (this.FreqType == enumFrequencyType.Scan) ? this.MaxFrequency * 10 : this.FixedFrequency * 10;

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            // Time scans declare a fourth output variable, ExtraVariable, with signal type 3. All
            // other scan types declare only frequency and the real and imaginary impedance.
            if (this.ScanType == enumScanType.TimeScan)
                return new List<(string varname, bool useInOutputs, int signalType, int quantity)>
			    {
				    (parameters.FrequencyVariable, true, 0, 0),
				    (parameters.RealImpedanceVariable, true, 1, 0),
				    (parameters.ImaginaryImpedanceVariable, true, 2, 0),
				    (parameters.ExtraVariable, true, 3, 0),
			    };

            // Tuple fields are the variable name, whether it is used in outputs, the signal type
            // and the quantity. The signal types 0 to 2 are the same as in the time-scan list.
            return new List<(string varname, bool useInOutputs, int signalType, int quantity)>
            {
                (parameters.FrequencyVariable, true, 0, 0),
                (parameters.RealImpedanceVariable, true, 1, 0),
                (parameters.ImaginaryImpedanceVariable, true, 2, 0),
            };
        }

        #endregion
    }
}
