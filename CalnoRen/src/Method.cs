/*
 * Holds the settings shared by every measurement technique and leaves technique-specific behaviour
 * to abstract members that subclasses implement, such as axis extents, duration estimates,
 * MethodScript generation and measurement reception. Most settable properties store through
 * SetField or a guarded setter and then raise PropertyChanged, so bound views can follow edits.
 * The two ranging properties subscribe to their objects' RangingChanged event and forward it as a
 * change of the property itself. Static tables map technique numbers to method identifier strings.
 * Equality looks only at the extra value mask, the technique, the multiplexer channel bits and the
 * multiplexer method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;

namespace CalnoRen
{
    /// <summary>
    /// Generic method class
    /// </summary>
    public abstract partial class Method : INotifyPropertyChanged
    {
        #region Properties / enums / constructor

        /// <summary>
        /// Powerline frequency for 50 or 60 Hz noise suppression
        /// </summary>
        public static int PowerFreq
        {
            // The value is static, so one power frequency applies to every method instance at
            // once.
            get { return powerFrequency; }
            set
            {
                // Only 50 and 60 are accepted; any other value throws InvalidPowerFreqException
                // before assignment, so the previous frequency stays in effect.
                if (value != 50 && value != 60)
                    throw new InvalidPowerFreqException(value);

                powerFrequency = value;
            }
        }
        private static int powerFrequency = 50;

        /// <summary>
        /// Set once by the constructor and compared in Equals, so two methods with different
        /// technique numbers are never equal.
        /// </summary>
        public int Technique;

        /// <summary>
        /// A charge array is recorded when the technique limits the measurement by charge.
        /// </summary>
        public bool CreateChargeArray() => this is Techniques.IChargeLimits limits && (limits.UseChargeLimitMax || limits.UseChargeLimitMin);

        // Keys of shared technique-specific method file lines, and the mixed mode names.
        internal const string PAR_FREQUENCY = "Frequency", PAR_PULSEAMPLITUDE = "PulseAmplitude", PAR_MEASUREI_FORWARD_REVERSE = "MeasureIForwardReverse";
        internal const string NAME_MIXED_MODE = "Mixed Mode", ShortName_MIXED_MODE = "MM";

        public bool MethodIsGalvanostatic = false;
        public int SmoothLevel = 0;
        /// <summary>
        /// The setter assigns and then notifies without comparing against the old value, unlike
        /// MinPeakHeight and MinPeakWidth, which skip the notification when the value is unchanged.
        /// </summary>
        public string MethodFilename
        {
            get { return methodFilenameText; }
            set
            {
                methodFilenameText = value;
                this.OnPropertyChanged(() => MethodFilename);
            }
        }
        private string methodFilenameText;
        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged.
        /// </summary>
        public bool SavedToFile { get; set; }
        public string Notes
        {
            get { return notesText; }
            set { this.SetField(ref notesText, value, () => Notes); }
        }
        private string notesText;
        public bool UseIRDropComp
        {
            get { return useIRDropCompFlag; }
            set { this.SetField(ref useIRDropCompFlag, value, () => UseIRDropComp); }
        }
        private bool useIRDropCompFlag;
        /// <summary>
        /// The attributes give the label shown for this value and the key "IRDropCompRes" with unit
        /// "Ohm" under which a script may override it; the default is 1.
        /// </summary>
        [Description("Compensated iR resistance")]
        [CalnoRen.Techniques.ScriptOverridable("IRDropCompRes", "Ohm")]
        public float IRDropCompRes
        {
            get { return irDropCompResValue; }
            set { this.SetField(ref irDropCompResValue, value, () => IRDropCompRes); }
        }
        private float irDropCompResValue = 1f;
        public float ReferenceElectrodeOffset
        {
            get { return referenceElectrodeOffsetValue; }
            set { this.SetField(ref referenceElectrodeOffsetValue, value, () => ReferenceElectrodeOffset); }
        }
        private float referenceElectrodeOffsetValue;
        public string ReferenceElectrodeName
        {
            get { return referenceElectrodeNameText; }
            set { this.SetField(ref referenceElectrodeNameText, value, () => ReferenceElectrodeName); }
        }
        private string referenceElectrodeNameText;

        /// <summary>
        /// Defaults to false; techniques that allow holding during a measurement override this.
        /// </summary>
        public virtual bool SupportsHoldDuringMeasurement
        {
            get { return false; }
        }

        protected Ranging _ranging = null;
        public Ranging Ranging
        {
            get
            {
                return _ranging;
            }
            // The handler is detached from the old object before the swap, so a replaced Ranging
            // no longer raises notifications on this method; null is accepted and then leaves
            // nothing subscribed.
            set
            {
                if (_ranging != null)
                    _ranging.RangingChanged -= OnRangingChanged;

                _ranging = value;

                if (_ranging != null)
                    _ranging.RangingChanged += OnRangingChanged;

                // Raised on every assignment, including when the same instance or null is assigned
                // again.
                OnPropertyChanged(nameof(Ranging));
            }
        }
        /// <summary>
        /// Turns a change inside the Ranging object into a change of the Ranging property, so
        /// listeners re-read it even though the reference did not change.
        /// </summary>
        private void OnRangingChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Ranging));
        }

        protected RangingPotential _rangingPotential = null;
        public RangingPotential RangingPotential
        {
            get
            {
                return _rangingPotential;
            }
            // Same detach, assign and attach sequence as Ranging, so only the current
            // RangingPotential can raise notifications on this method.
            set
            {
                if (_rangingPotential != null)
                    _rangingPotential.RangingChanged -= OnRangingPotentialChanged;

                _rangingPotential = value;

                if (_rangingPotential != null)
                    _rangingPotential.RangingChanged += OnRangingPotentialChanged;

                OnPropertyChanged("RangingPotential");
            }
        }
        private void OnRangingPotentialChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("RangingPotential");
        }

        /// <summary>
        /// Minimum height of peak
        /// </summary>
        public float MinPeakHeight
        {
            get { return minPeakHeightValue; }
            set
            {
                // Exact float comparison: a NaN value never equals the stored value, so assigning
                // NaN notifies every time.
                if (value != minPeakHeightValue)
                {
                    minPeakHeightValue = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinPeakHeight)));
                }
            }
        }
        private float minPeakHeightValue = 0;

        /// <summary>
        /// Width of peak (ms), specified at half maximum
        /// </summary>
        public float MinPeakWidth
        {
            get { return minPeakWidthValue; }
            set
            {
                if (value != minPeakWidthValue)
                {
                    minPeakWidthValue = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinPeakWidth)));
                }
            }
        }
        /// <summary>
        /// Default minimum width of 0.1, in milliseconds per the summary above.
        /// </summary>
        private float minPeakWidthValue = 0.1f;
        /// <summary>
        /// This field and the four view bounds below are plain fields, so changing them raises no
        /// notification.
        /// </summary>
        public float PeakOverlap = 0;
        public float ViewLeft;
        public float ViewRight;
        public float ViewBottom;
        public float ViewTop;
        /// <summary>
        /// Concentration unit used in calibration curve
        /// </summary>
        public CalnoRen.Units.Unit ConcentrationUnit
        {
            get { return concentrationUnitValue; }
            set { this.SetField(ref concentrationUnitValue, value, () => ConcentrationUnit); }
        }
        private CalnoRen.Units.Unit concentrationUnitValue;

        public float PeakWindow
        {
            get { return peakWindowValue; }
            set
            {
                this.SetField(ref peakWindowValue, value, () => PeakWindow);
            }
        }
        /// <summary>
        /// Default peak window of 0.1; the setter goes through SetField like the other notifying
        /// properties.
        /// </summary>
        private float peakWindowValue = 0.1f;

        public CalnoRen.Data.DataArrayType DefaultXAxis;
        /// <summary>
        /// Kept apart from DefaultXAxis, with its own default of BipotPotential, and exposed
        /// through DefaultXArrayTypeBipotPotential.
        /// </summary>
        private CalnoRen.Data.DataArrayType defaultXArrayType = CalnoRen.Data.DataArrayType.BipotPotential;
        public CalnoRen.Data.DataArrayType DefaultXArrayTypeBipotPotential
        {
            get { return defaultXArrayType; }
            set { defaultXArrayType = value; }
        }

        public CalnoRen.Data.DataArrayType DefaultYAxis;
        /// <summary>
        /// Computed on each read from the current DefaultXAxis, so assigning that field changes the
        /// unit without any notification; DefaultYUnit works the same way from DefaultYAxis.
        /// </summary>
        public CalnoRen.Units.Unit DefaultXUnit
        {
            get { return CalnoRen.Data.DataArray.GetDefaultUnit(DefaultXAxis); }
        }
        public CalnoRen.Units.Unit DefaultYUnit
        {
            get { return CalnoRen.Data.DataArray.GetDefaultUnit(DefaultYAxis); }
        }

        public bool UseStirrer = false;

        /// <summary>
        /// Default constructor
        /// </summary>
        protected Method(int technique)
        {
            // Field initializers have already run at this point, but a derived constructor body
            // has not, so objects built here must not depend on subclass fields being set.
            Technique = technique;
            // Passes this before the subclass constructor has finished, so PolyEmStatMethodEx
            // receives a partly initialized method.
            PolyEmStat = new PolyEmStatMethodEx(this);
            // The type test sees the runtime subclass even inside the base constructor, so
            // techniques implementing IPotentiometric get MuxSettings built with true.
            MuxSett = new MuxSettings(this is Techniques.IPotentiometric);
            // BiPotCR is passed for all three arguments of the AutoRanging.
            BipotRanging = new AutoRanging(BiPotCR, BiPotCR, BiPotCR);
        }

        public PolyEmStatMethodEx PolyEmStat;

        internal PolyEmStatMethodEx.enumEMode EMode;

        public bool RecordCE = false;

        private float minimumDuration;
        private float maximumDuration;
        private float startTime;
        private float endTime;
        private float stepSize;
        private float holdTime;
        private float sensitivity;
        private bool useAutoRangeFlag;
        private float rangeTolerance;
        private Ranging rangingCache;
        private Method.EnumCalnoRenBipotMode bipotModeValue;
        private float minimumPotential;
        private float maximumPotential;
        private float preconditionTime;
        private float equilibrationTime;
        private int sampleCount;
        private bool invertSignalFlag;
        private int averageCount;
        private bool autoGainFlag;
        private int filterIndex;
        private bool bipotEnabledFlag;
        private int channelIndex;
        private bool reverseScanFlag;
        private bool holdEnabledFlag;
        private int ocpMode;
        internal List<string> channelNameList;
        internal List<string> ocpParameterNames;
        internal List<string> ocpCorrectedNames;
        private float lowerLimit;
        private float ocpStabilityCriterion;
        private float anodicSlope;
        private float cathodicSlope;
        private float leadTime;
        private float areaValue;
        private float densityValue;

        private CurrentRange bipotCurrentRange = CurrentRange.FromCRByte(3);
        private bool recordSpectrumFlag = false;
        private bool useSyncFlag = false;
        private bool keepRangeFlag = false;
        private bool autoSwitchFlag = false;
        private bool calibrationFlag = false;
        private string scriptTextValue = string.Empty;
        private float defaultRatioValue = 0.5f;

        #region Advanced Setting
        /// <summary>
        /// Protected and defaulting to HighSpeed, so subclasses can set a different starting mode
        /// directly without a notification.
        /// </summary>
        protected MethodScript.PGStatModes _pgStatMode = MethodScript.PGStatModes.HighSpeed;
        public virtual MethodScript.PGStatModes PGStatMode
        {
            get { return _pgStatMode; }
            set { this.SetField(ref _pgStatMode, value, () => PGStatMode); }
        }

        public bool OverridePGStatMode
        {
            get { return overridePGStatModeFlag; }
            set { this.SetField(ref overridePGStatModeFlag, value, () => OverridePGStatMode); }
        }
        private bool overridePGStatModeFlag = false;
        /// <summary>
        /// Write-only: true maps to LowSpeed and false to HighSpeed through the notifying
        /// PGStatMode setter.
        /// </summary>
        [Obsolete("Use PGStatMode property instead")]
        public bool UseAlternativeSignalTrain { set { PGStatMode = value ? MethodScript.PGStatModes.LowSpeed : MethodScript.PGStatModes.HighSpeed; } }
        public PotentionstatChannels SelectedPotentiostatChannel
        {
            get { return selectedPotentiostatChannelValue; }
            set { this.SetField(ref selectedPotentiostatChannelValue, value, () => SelectedPotentiostatChannel); }
        }
        private PotentionstatChannels selectedPotentiostatChannelValue = PotentionstatChannels.Default;

        public bool OverridePotentialRange
        {
            get { return overridePotentialRangeFlag; }
            set { this.SetField(ref overridePotentialRangeFlag, value, () => OverridePotentialRange); }
        }
        private bool overridePotentialRangeFlag = false;
        /// <summary>
        /// Lower bound of Potential Range (V)
        /// </summary>
        [Description("Min E range override")]
        public float OverridePotentialRangeMin
        {
            get { return overridePotentialRangeMinValue; }
            set { this.SetField(ref overridePotentialRangeMinValue, value, () => OverridePotentialRangeMin); }
        }
        /// <summary>
        /// Both override bounds default to 0 V, so turning on OverridePotentialRange without
        /// setting them gives a zero-width range.
        /// </summary>
        private float overridePotentialRangeMinValue = 0f;
        /// <summary>
        /// Upper bound of Potential Range (V)
        /// </summary>
        [Description("Max E range override")]
        public float OverridePotentialRangeMax
        {
            get { return overridePotentialRangeMaxValue; }
            set { this.SetField(ref overridePotentialRangeMaxValue, value, () => OverridePotentialRangeMax); }
        }
        private float overridePotentialRangeMaxValue = 0f;

        public bool OverrideBandwidth
        {
            get { return overrideBandwidthFlag; }
            set
            {
                // Turning the override on clears the stored value to NaN before the flag is saved,
                // so any bandwidth set while the override was off is discarded and the next read
                // of Bandwidth reseeds it from DefaultBandwidth. Turning it off leaves the stored
                // value alone.
                if (value)
                    bandwidthValue = float.NaN;

                this.SetField(ref overrideBandwidthFlag, value, () => OverrideBandwidth);
            }
        }
        private bool overrideBandwidthFlag = false;
        /// <summary>
        /// NaN marks that no overriding bandwidth has been chosen yet.
        /// </summary>
        private float bandwidthValue = float.NaN;
        public float Bandwidth
        {
            get
            {
                // Lazy seeding: with the override on and a NaN stored value, the default is copied
                // in and becomes the editable override, e.g. DefaultBandwidth 1000 stores and
                // returns 1000.
                if (OverrideBandwidth && float.IsNaN(bandwidthValue))
                    bandwidthValue = DefaultBandwidth;

                // With the override off the stored value is ignored and the subclass default is
                // returned, even if the setter was used.
                return OverrideBandwidth ? bandwidthValue : DefaultBandwidth;
            }
            set { this.SetField(ref bandwidthValue, value, () => Bandwidth); }
        }
        /// <summary>
        /// Divides 4.595 by 2π times the rise time, e.g. a rise time of 0.001 gives 4.595 /
        /// 0.0062832 ≈ 731.3. A zero rise time gives float infinity instead of throwing, and a
        /// negative one gives a negative result.
        /// </summary>
        public static float ConvertRiseTimeToBandwidth(float riseTime)
        {
            return 4.595f / (float)(2 * Math.PI * riseTime);
        }

        /// <param name="capabilities">instrument capabilities, may be null</param>
        public abstract bool SupportsHWSync(Devices.DeviceCapabilities capabilities);

        /// <summary>
        /// Defaults to None and takes part in Equals, so methods that differ only in their extra
        /// value mask are not equal.
        /// </summary>
        public ExtraValueMask ExtraValueMsk { 
            get { 
                return extraValueMask; 
            } 
            set 
            {
                this.SetField(ref extraValueMask, value, () => ExtraValueMsk);
            }
        }
        private ExtraValueMask extraValueMask = ExtraValueMask.None;

        public SE2vsXChannels SE2vsXChannel
        {
            get { return se2vsXChannelValue; }
            set { this.SetField(ref se2vsXChannelValue, value, () => SE2vsXChannel); }
        }
        private SE2vsXChannels se2vsXChannelValue = SE2vsXChannels.SEvsSE2;

        /// <summary>
        /// The flag is stored as given; whether a device can do hardware sync is answered
        /// separately by SupportsHWSync.
        /// </summary>
        public bool UseHWSync
        {
            get { return useHWSyncFlag; }
            set { this.SetField(ref useHWSyncFlag, value, () => UseHWSync); }
        }
        private bool useHWSyncFlag;
        /// <summary>
        /// Supplied by each technique; Bandwidth returns it when there is no override and copies it
        /// when seeding an override.
        /// </summary>
        protected abstract float DefaultBandwidth { get; }
        #endregion

        /// <summary>
        /// One bit per multiplexer channel, 128 in all, every bit starting false; Equals compares
        /// these bit by bit.
        /// </summary>
        public BitArray UseMuxChannel = new BitArray(128);

        private MuxMethod muxMethodValue = CalnoRen.MuxMethod.None;

        public Method.MuxSettings MuxSett;

        /// <summary>
        /// These statics are shared by all instances and start at zero.
        /// </summary>
        public static byte PGAGAINBYTE = 0, FILTERBYTE = 0;
        public static int OPTIONSINT = 0;

        internal static byte muxChannelCode = 0;
        private bool defaultMuxEnabledFlag = true;

        /// <summary>
        /// Defaults to current ranging; techniques that range on potential override it.
        /// </summary>
        public virtual RangingTypes RangingType
        {
            get { return Method.RangingTypes.Current; }
        }

        /// <summary>
        /// By default ignores the capabilities and returns RangingType.
        /// </summary>
        public virtual RangingTypes SupportedRangingType(Devices.DeviceCapabilities capabilities) => RangingType;

        /// <summary>
        /// Both channel-name tables are built once when the type is initialized, keyed 0 and 1,
        /// with text taken from StringTable.
        /// </summary>
        public static readonly IReadOnlyDictionary<int, string> SE2VersusXChannelNames = new Dictionary<int, string>
        {
            { 0, StringTable.Get(-932537583) },
            { 1, StringTable.Get(-932537599) }
        };

        public static readonly IReadOnlyDictionary<int, string> SE2ExtraValueChannelNames = new Dictionary<int, string>
        {
            { 0, StringTable.Get(-932537551) },
            { 1, StringTable.Get(-932537554) }
        };

        /// <summary>
        /// Returns true for any capabilities, including null; techniques that cannot store on the
        /// device override it.
        /// </summary>
        public virtual bool SupportsDeviceStorage(Devices.DeviceCapabilities deviceCapabilities)
        {
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object o)
        {
            Method that;
            // A null argument or one that is not a Method yields false before any field is read.
            if ((that = o as Method) == null)
                return false;

            if (that.ExtraValueMsk != ExtraValueMsk)
                return false;

            if (that.Technique != Technique)
                return false;

            // The loop bound comes from the other instance's array; both arrays start at 128 bits,
            // so with unchanged arrays every channel is compared.
            for (int index = 0; index < that.UseMuxChannel.Length; index++)
            {
                if (this.UseMuxChannel[index] != that.UseMuxChannel[index])
                    return false;
            }

            // Reached only when mask, technique and all channel bits match; the result is then
            // true exactly when both MuxMethod values are equal. Other settings, such as
            // potentials or notes, are not compared.
            return !(this.MuxMethod != that.MuxMethod) ? true : false;
        }

        #region Delegates and variables for raising events
        /// <summary>
        /// Property changed event. Raised everytime a pproperty's value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// With no subscribers the event is null and the call does nothing, so setters can notify
        /// before any view is attached.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion
        #endregion

        #region Abstract methods to override
        /// <summary>
        /// The four plot extents and two curve directions below are defined per technique.
        /// </summary>
        public abstract float XLeft { get; }
        public abstract float XRight { get; }
        public abstract float YBottom { get; }
        public abstract float YTop { get; }
        public abstract CurveDirection XDirection { get; }
        public abstract CurveDirection YDirection { get; }
        /// <summary>
        /// Returns a small string representation of this method
        /// </summary>
        public abstract string ToShortString();

        /// <summary>
        /// Returns unique identifier string for this method
        /// </summary>
        /// <returns>Identifier string.</returns>
        public abstract string GetMethodID();

        /// <summary>
        /// Built when the type is initialized, from StringTable entries. MethodIdsByTechniqueId
        /// refers to these entries by position, so inserting or reordering items changes that
        /// mapping. This field must stay above it, because static initializers run in textual order
        /// and the list would otherwise still be null when the dictionary reads it.
        /// </summary>
        public static List<string> MethodIds = new List<string>()
        {
            StringTable.Get(-932526691),
            StringTable.Get(-932526709),
            StringTable.Get(-932526719),
            StringTable.Get(-932526657),
            StringTable.Get(-932526667),
            StringTable.Get(-932526685),
            StringTable.Get(-932530384),
            StringTable.Get(-932537561),
            StringTable.Get(-932527016),
            StringTable.Get(-932527023),
            StringTable.Get(-932530386),
            StringTable.Get(-932527025),
            StringTable.Get(-932527035),
            StringTable.Get(-932537379),
            StringTable.Get(-932527000),
            StringTable.Get(-932526989),
            StringTable.Get(-932527073),
            StringTable.Get(-932537400),
            StringTable.Get(-932527007),
            StringTable.Get(-932520737),
            StringTable.Get(-932520727),
            StringTable.Get(-932520781),
            StringTable.Get(-932523185),
            StringTable.Get(-932523159),
            StringTable.Get(-932527083),
            StringTable.Get(-932537407),
            StringTable.Get(-932527101),
            StringTable.Get(-932520149),
            StringTable.Get(-932520490)
        };

        /// <summary>
        /// Maps a technique number to one or more method identifiers, e.g. technique 0 gives
        /// entries 0 and 22, and technique 10 gives four. There is no key 16, so reading that key
        /// with the indexer throws KeyNotFoundException; TryGetValue avoids this.
        /// </summary>
        public static Dictionary<int, string[]> MethodIdsByTechniqueId = new Dictionary<int, string[]>()
        {
            { 0, new [] { MethodIds[0], MethodIds[22] } },
            { 1, new [] { MethodIds[1] } },
            { 2, new [] { MethodIds[2] } },
            { 3, new [] { MethodIds[3] } },
            { 4, new [] { MethodIds[4] } },
            { 5, new [] { MethodIds[5], MethodIds[20], MethodIds[6] } },
            { 6, new [] { MethodIds[7] } },
            { 7, new [] { MethodIds[8], MethodIds[23] } },
            { 8, new [] { MethodIds[9] } },
            { 9, new [] { MethodIds[10] } },
            { 10, new [] { MethodIds[11], MethodIds[12], MethodIds[21], MethodIds[19] } },
            { 11, new [] { MethodIds[13] } },
            { 12, new [] { MethodIds[14] } },
            { 13, new [] { MethodIds[15] } },
            { 14, new [] { MethodIds[16] } },
            { 15, new [] { MethodIds[17] } },
            { 17, new [] { MethodIds[18] } },
            { 18, new [] { MethodIds[24] } }
        };

        #endregion

        /// <summary>
        /// Each technique supplies its own message for a data rate or bandwidth limit.
        /// </summary>
        protected abstract string MSMaxDataRateOrBandwidthErrorMessage { get; }

        /// <summary>
        /// The attributes label this value "E Begin" and let a script override it under
        /// "BeginPotential", in volts.
        /// </summary>
        [Description("E Begin")]
        [CalnoRen.Techniques.ScriptOverridable("BeginPotential", "V")]
        public abstract float BeginPotential { get; set; }

        /// <summary>
        /// Return the *estimated* time it will take for this method to execute.
        /// </summary>
        /// <param name="capab">Provide the instrument capabilities (<see cref="Devices.DeviceCapabilities"/>) for a better estimate.</param>
        /// <returns></returns>
        public abstract float GetMinimumEstimatedMeasurementDuration(Devices.DeviceCapabilities capab);

        /// <summary>
        /// The capabilities argument may be omitted and then defaults to null.
        /// </summary>
        public abstract float GetPointsPerSecond(Devices.DeviceCapabilities capabilities = null);
        protected abstract IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters);

        /// <summary>
        /// The forEditor flag and the optional connection are passed through to the technique's own
        /// script generation.
        /// </summary>
        public abstract MethodScript ToMethodScript(Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null);

        protected abstract float GetSampleProcessingWindow();

        /// <summary>
        /// Convert original to bounded sampling rate
        /// </summary>
        /// <param name="originalRate"></param>
        /// <returns></returns>
        protected abstract float ConvertedMaxSamplingRate(float originalRate);
        /// <summary>
        /// Each technique supplies its response time for the given device capabilities.
        /// </summary>
        protected abstract float GetResponseTime(Devices.DeviceCapabilities capabilities);

        /// <summary>
        /// Synchronous and task-based variants for the same multiplexer channel and measurement
        /// type; the buffer is optional in both, and the task variant also takes an optional
        /// TaskBarrier.
        /// </summary>
        public abstract ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null);
        public abstract System.Threading.Tasks.Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null);

    }
}
