/*
 * Holds the settings shared by scan-type methods on top of Method. Most are per-analyte arrays of
 * four entries: names, peak potentials and windows, autodetect flags, syringe solution numbers and
 * standard concentrations. There is also a 4×4 volume-concentration table, the cell and sample
 * volumes, and several enumerated modes. Whole arrays are replaced through setters that go through
 * SetField, while each Set… method edits one element in place and raises OnPropertyChanged itself.
 * Serialize writes the base data, then a tag line and one named value per setting. Deserialize
 * lets the base parse the same text first, then picks out these keys line by line, using the same
 * StringTable ids as Serialize, so the two must change together.
 */
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using CalnoRen.Data;

namespace CalnoRen
{
    /// <summary>
    /// Field initializers and the constructor give every per-analyte array four slots. Deserialize
    /// may replace an array with one of whatever length the text holds, and the indexed Set…
    /// methods then follow that length.
    /// </summary>
    public abstract class ScanMethod : Method, IDisposable
    {
        /// <summary>
        /// AnalyteName and SolutionNr are assigned through their setters, replacing the arrays made
        /// by the field initializers. The default modes are standard addition with volumes added to
        /// the cell.
        /// </summary>
        public ScanMethod(int t) : base(t)
        {
            this.AnalyteName = new string[4];
            SolutionNr = new int[4];
            Determination = enumDetermination.StandardAddition;
            StandardsValues = enumStandardsValues.VolumesAddedToCell;
        }

        /// <summary>
        /// True only for the four technique types tested below. Any other derived method reports
        /// false whatever its Determination setting.
        /// </summary>
        public bool SupportsDetermination
        {
            get
            {
                return (
                    this is CalnoRen.Techniques.LinearSweep ||
                    this is CalnoRen.Techniques.SquareWave ||
                    this is CalnoRen.Techniques.DifferentialPulse ||
                    this is CalnoRen.Techniques.ChronoPotStripping);
            }
        }

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            List<(string, bool, int, int)> defaultVars = new List<(string, bool, int, int)>();
            defaultVars.Add((parameters.PotentialVariable, false, 0, 0));
            defaultVars.Add((parameters.CurrentVariable, true, 1, 1));
            return defaultVars;
        }

        /// <summary>
        /// The window is three quarters of the time between two points. For example, 20 points per
        /// second gives 0.75 / 20 = 0.0375 s. A rate of zero makes the float division give positive
        /// infinity.
        /// </summary>
        protected override float GetSampleProcessingWindow()
        {
            float pointsPerSecond = GetPointsPerSecond(null);
            float windowInSeconds = 0.75f / pointsPerSecond;
            return windowInSeconds;
        }

        /// <summary>
        /// Scan methods pass the maximum sampling rate through unchanged.
        /// </summary>
        protected override float ConvertedMaxSamplingRate(float originalRate)
        {
            return originalRate;
        }

        /// <summary>
        /// Left to the base. Equals only adds a StandardsValues check to base.Equals, so objects it
        /// calls equal were already equal for the base.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private enumBlankType _blankType;
        /// <summary>
        /// Gets/sets the buffer blank type. <see cref="enumBlankType"/>
        /// </summary>
        public enumBlankType BlankType { get => _blankType; set => SetField(ref this._blankType, value, () => BlankType); }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string[] _analyteName = new string[4];
        /// <summary>
        /// Gets/sets the peak analyte name (max 5 chars).
        /// </summary>
        public string[] AnalyteName { get => _analyteName; set => SetField(ref this._analyteName, value, () => AnalyteName); }
        /// <summary>
        /// iAnalyte must be a valid index of the current array. The comparison runs before
        /// truncation, so a long name equal to the stored entry returns early. Otherwise names
        /// longer than five characters are cut, so "Cadmium" is stored as "Cadmi". A null name
        /// returns early only while the slot is still null, as it is initially; otherwise
        /// name.Length throws.
        /// </summary>
        public void SetAnalyteName(int iAnalyte, string name)
        {
            if (_analyteName[iAnalyte] == name) return;
            if (name.Length > 5)
                name = name.Remove(5);
            _analyteName[iAnalyte] = name;
            // The element is changed inside the existing array, so no setter runs. The change
            // notification is raised here by name instead, and this holds for each Set… method
            // below.
            OnPropertyChanged(StringTable.Get(-932548657));
        }

        


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int[] _solutionNr = new int[4];
        /// <summary>
        /// Gets/sets the solution number at the corresponding syringe position
        /// </summary>
        public int[] SolutionNr { get => _solutionNr; set => SetField(ref this._solutionNr, value, () => SolutionNr); }
        public void SetSolutionNr(int index, int value)
        {
            if (SolutionNr[index] == value) return;
            _solutionNr[index] = value;
            OnPropertyChanged(StringTable.Get(-932548611));
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool[] _analytePeakAutodetect = new bool[] { true, true, true, true };
        /// <summary>
        /// Gets/sets if autodetect is used for the current mass eluted peak of each analyte.
        /// </summary>
        public bool[] AnalytePeakAutodetect { get => _analytePeakAutodetect; set => SetField(ref this._analytePeakAutodetect, value, () => AnalytePeakAutodetect); }
        /// <summary>
        /// Slots start true, so a new method autodetects every analyte until a slot is set false.
        /// </summary>
        public void SetAnalytePeakAutodetect(int iAnalyte, bool value)
        {
            if (value == AnalytePeakAutodetect[iAnalyte]) return;
            _analytePeakAutodetect[iAnalyte] = value;
            OnPropertyChanged(StringTable.Get(-932548638));
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[] _ePeaks = new float[4];
        /// <summary>
        /// Gets/sets the mass eluted peak potential. Only applies if <see cref="ScanMethod.AnalytePeakAutodetect"/> is set to false.
        /// </summary>
        public float[] EPeaks { get => _ePeaks; set => SetField(ref this._ePeaks, value, () => EPeaks); }
        public void SetEPeaks(int iAnalyte, float EPeak)
        {
            // A NaN argument never compares equal, so it is stored and notified on every call.
            if (EPeak != EPeaks[iAnalyte])
            {
                this._ePeaks[iAnalyte] = EPeak;
                OnPropertyChanged(StringTable.Get(-932548722));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[] _ePeakLeft = new float[4];
        /// <summary>
        /// Gets/sets the left E window. Only applies if <see cref="ScanMethod.AnalytePeakAutodetect"/> is set to false.
        /// </summary>
        public float[] EPeakLeft { get => _ePeakLeft; set => SetField(ref this._ePeakLeft, value, () => EPeakLeft); }
        public void SetEPeakLeft(int iAnalyte, float EPeakLeftNew)
        {
            // The float comparison is exact, so a value differing only by rounding counts as a
            // change and raises the notification.
            if (EPeakLeftNew == EPeakLeft[iAnalyte]) return;
            _ePeakLeft[iAnalyte] = EPeakLeftNew;
            OnPropertyChanged(StringTable.Get(-932548677));
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[] _ePeakRight = new float[4];
        /// <summary>
        /// Gets/sets the right E window. Only applies if <see cref="ScanMethod.AnalytePeakAutodetect"/> is set to false.
        /// </summary>
        public float[] EPeakRight { get => _ePeakRight; set => SetField(ref this._ePeakRight, value, () => EPeakRight); }
        public void SetEPeakRight(int iAnalyte, float EPeakRightNew)
        {
            if (EPeakRightNew == EPeakRight[iAnalyte]) return;
            _ePeakRight[iAnalyte] = EPeakRightNew;
            OnPropertyChanged(StringTable.Get(-932548693));
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[] _standardConcentration = new float[4];
        /// <summary>
        /// Gets the standard concentration
        /// </summary>
        public float[] StandardConcentration { get => _standardConcentration; private set => SetField(ref this._standardConcentration, value, () => StandardConcentration); }
        /// <summary>
        /// The array setter is private, so code outside this class changes concentrations one slot
        /// at a time through this method.
        /// </summary>
        public void SetStandardConcentration(int index, float value)
        {
            if (StandardConcentration[index] == value) return;
            _standardConcentration[index] = value;
            OnPropertyChanged(StringTable.Get(-932549032));
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[,] _volumeConcentration = new float[4, 4];
        /// <summary>
        /// Gets the standard volume concentration.
        /// </summary>
        public float[,] VolumeConcentration { get => _volumeConcentration; set => SetField(ref this._volumeConcentration, value, () => VolumeConcentration); }
        /// <summary>
        /// row and col must lie within the current matrix, 0–3 for the default 4×4. Deserialize can
        /// replace the matrix with one of another shape.
        /// </summary>
        public void SetVolumeConcentration(int row, int col, float value)
        {
            if (VolumeConcentration[row, col] == value) return;
            _volumeConcentration[row, col] = value;
            OnPropertyChanged(StringTable.Get(-932549052));
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _sampleVolume;
        /// <summary>
        /// Gets/sets the sample volume in ml.
        /// </summary>
        public float SampleVolume { get => _sampleVolume; set => SetField(ref this._sampleVolume, value, () => SampleVolume); }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _cellVolume;
        /// <summary>
        /// Gets/sets the cell volume in ml.
        /// </summary>
        public float CellVolume { get => _cellVolume; set => SetField(ref this._cellVolume, value, () => CellVolume); }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private enumDetermination _determination;
        /// <summary>
        /// Gets/sets determination mode (standard-addition/stripping-chronopotentiometry). <see cref="enumDetermination"/>
        /// </summary>
        public enumDetermination Determination { get => _determination; set => SetField(ref this._determination, value, () => Determination); }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private enumStandardsValues _standardsValues;
        /// <summary>
        /// Gets/sets the mode of the stripping chronopotentiometry. <see cref="enumStandardsValues"/>
        /// </summary>
        public enumStandardsValues StandardsValues { get => _standardsValues; set => SetField(ref this._standardsValues, value, () => StandardsValues); }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private enumUsePeakValue _peakValue;
        /// <summary>
        /// Gets/sets peakcalculation method. <see cref="enumUsePeakValue"/>
        /// </summary>
        public enumUsePeakValue PeakValue { get => _peakValue; set => SetField(ref this._peakValue, value, () => PeakValue); }

        /// <summary>
        /// These are plain public fields, so changing them raises no property-change notification.
        /// They are still written by Serialize and read by Deserialize.
        /// </summary>
        public float[] EPretreat = new float[4];
        public float[] tPretreat = new float[4];

        #endregion

        /// <summary>
        /// base.ToHex0 runs first, so the timing unit and the byte at index 8 set here take
        /// precedence over anything the base stored in the same places.
        /// </summary>
        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);

            m.ADTimingUnit = 0.0001f;
            m[8] = 0x02;

        }

        /// <summary>
        /// Beyond base equality only StandardsValues is compared. Analyte arrays, volumes and the
        /// other modes here do not affect the result.
        /// </summary>
        public override bool Equals(object o)
        {
            if (!base.Equals(o))
                return false;
            var that = o as ScanMethod;
            if (o == null)
                return false;
            if (this.StandardsValues != that.StandardsValues)
                return false;
            return true;
        }

        /// <summary>
        /// After the base data comes a tag line, then one named entry per setting. Deserialize
        /// matches by key rather than position, but each StringTable id here must equal the one it
        /// tests. AnalytePeakAutodetect is written with its own length.
        /// </summary>
        public override void Serialize(TextWriter tw)
        {
            base.Serialize(tw);
            ValueTextHelper.WriteTagged(tw, StringTable.Get(-932549022));
            ValueTextHelper.WriteNamedTexts(tw, StringTable.Get(-932549105), AnalyteName);
            ValueTextHelper.WriteNamedInt(tw, StringTable.Get(-932549069), (int)BlankType);
            ValueTextHelper.WriteNamedFloat(tw, StringTable.Get(-932549088), CellVolume);
            ValueTextHelper.WriteNamedInt(tw, StringTable.Get(-932548906), (int)Determination);
            ValueTextHelper.WriteNamedFloatArray(tw, StringTable.Get(-932548870), EPeakLeft);
            ValueTextHelper.WriteNamedFloatArray(tw, StringTable.Get(-932548885), EPeakRight);
            ValueTextHelper.WriteNamedFloatArray(tw, StringTable.Get(-932548967), EPeaks);
            ValueTextHelper.WriteNamedBoolArray(tw, StringTable.Get(-932548982), AnalytePeakAutodetect, AnalytePeakAutodetect.Length);
            ValueTextHelper.WriteNamedFloatArray(tw, StringTable.Get(-932548931), EPretreat);
            ValueTextHelper.WriteNamedFloatArray(tw, StringTable.Get(-932548958), tPretreat);
            ValueTextHelper.WriteNamedInt(tw, StringTable.Get(-932549293), (int)PeakValue);
            ValueTextHelper.WriteNamedFloat(tw, StringTable.Get(-932549312), SampleVolume);
            ValueTextHelper.WriteNamedIntArray(tw, StringTable.Get(-932549260), SolutionNr);
            ValueTextHelper.WriteNamedFloatArray(tw, StringTable.Get(-932549279), StandardConcentration);
            ValueTextHelper.WriteNamedInt(tw, StringTable.Get(-932549348), (int)StandardsValues);
            // The bounds are passed as 4 and 4 regardless of the matrix's actual dimensions.
            ValueTextHelper.WriteNamedFloatMatrix(tw, StringTable.Get(-932549372), VolumeConcentration, 4, 4);
        }

        public override void Deserialize(string contents)
        {
            // The base parses the full text first. This method then rescans every line for its own
            // keys, and lines whose key is not listed below are ignored.
            base.Deserialize(contents);
            StringReader sr = new StringReader(contents);
            string kw = string.Empty;
            string data = string.Empty;
            // Peek returns -1 at the end of the text, so the loop reads each line once.
            while (sr.Peek() > -1)
            {
                string line = sr.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref kw, ref data);
                // A key seen more than once leaves the last value. Arrays are replaced whole with
                // whatever length was parsed, through SetField except for EPretreat and tPretreat,
                // which are plain fields.
                if (kw == StringTable.Get(-932549105))
                    AnalyteName = ValueTextHelper.SplitPipes(data);
                else if (kw == StringTable.Get(-932549069))
                    BlankType = (enumBlankType)ValueTextHelper.ParseInt(data);
                else if (kw == StringTable.Get(-932549088))
                    CellVolume = ValueTextHelper.ParseFloat(data);
                else if (kw == StringTable.Get(-932548906))
                    Determination = (enumDetermination)ValueTextHelper.ParseInt(data);
                else if (kw == StringTable.Get(-932548870))
                    EPeakLeft = ValueTextHelper.ParseFloatArray(data);
                else if (kw == StringTable.Get(-932548885))
                    EPeakRight = ValueTextHelper.ParseFloatArray(data);
                else if (kw == StringTable.Get(-932548967))
                    EPeaks = ValueTextHelper.ParseFloatArray(data);
                else if (kw == StringTable.Get(-932548982))
                    AnalytePeakAutodetect = ValueTextHelper.ParseBoolArray(data);
                else if (kw == StringTable.Get(-932548931))
                    EPretreat = ValueTextHelper.ParseFloatArray(data);
                else if (kw == StringTable.Get(-932548958))
                    tPretreat = ValueTextHelper.ParseFloatArray(data);
                else if (kw == StringTable.Get(-932549293))
                    PeakValue = (enumUsePeakValue)ValueTextHelper.ParseInt(data);
                else if (kw == StringTable.Get(-932549312))
                    SampleVolume = ValueTextHelper.ParseFloat(data);
                else if (kw == StringTable.Get(-932549260))
                    SolutionNr = ValueTextHelper.ParseIntArray(data);
                else if (kw == StringTable.Get(-932549279))
                    StandardConcentration = ValueTextHelper.ParseFloatArray(data);
                else if (kw == StringTable.Get(-932549348))
                    StandardsValues = (enumStandardsValues)ValueTextHelper.ParseInt(data);
                else if (kw == StringTable.Get(-932549372))
                    VolumeConcentration = ValueTextHelper.ParseFloatMatrix(data);
            }
        }
    }
}
