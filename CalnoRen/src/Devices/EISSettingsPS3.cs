using System;
using System.Diagnostics.CodeAnalysis;

namespace CalnoRen.Devices
{
    /// <summary>
    /// EIS settings for PS3
    /// </summary>
    public class EISSettingsPS3 : EISSettings
    {
        /// <summary>
        /// The flags below are auto-properties that would otherwise be false, so this constructor
        /// is what turns them on.
        /// </summary>
        public EISSettingsPS3() : base()
        {
            UseCorrectionPhaseDelay = true; //improves performance at low frequencies, but can lower performance at sine frequencies around the filter switching points.

            //Calibration flags
            UseFreq0ACcoupled = true;
            UseFreq0FilterAc = true;
            UseFreq0FilterCF = true;
            UseFreq0HSTAB = true;
            UseFreq0PGAgain = true;
        }

        /// <inheritdoc/>
        public override ushort MinEquilSines { get { return 1; } }
        /// <inheritdoc/>
        public override ushort MaxEquilSines { get { return 5; } }
        /// <inheritdoc/>
        public override int MaxEquilTime { get { return 11000; } } //ms

        /// <inheritdoc/>
        public override int MinPointsac { get { return 8; } }
        /// <inheritdoc/>
        public override int MaxPointsac { get { return 4096; } }

        /// <inheritdoc/>
        public override float MaxAmpMDAC { get { return 0.35f; } }

        /// <summary>
        /// The property hands out this array itself, so writing an element changes the limits for
        /// every later call. The same holds for the other array properties here.
        /// </summary>
        private readonly float[] _maxFreqFilterAC = new float[] { 0.05f, 3, 100, 3000 };
        private float[] MaxFreqFilterAC { get { return _maxFreqFilterAC; } }

        /// <summary>
        /// Get corresponding byte value for filter AC
        /// </summary>
        public byte GetFilterACByte(float frequency)
        {
            float[] freq = MaxFreqFilterAC;
            for (byte i = 0; i < freq.Length; i++)
            {
                // Returns the index of the first limit strictly above the frequency. 0.01 Hz gives
                // 0, 50 Hz gives 2 and exactly 3 Hz gives 2. Frequencies from 3000 Hz up fall
                // through to 3, the same as the last index.
                if (frequency < freq[i])
                    return i;
            }
            return 3;
        }

        /// <inheritdoc/>
        public override float HSTABMaxFreqA { get { return 200; } }

        /// <inheritdoc/>
        public override float HSTABMaxFreqB { get { return 10; } }

        /// <inheritdoc/>
        public override bool UseHSTAB(float frequency, sbyte CRbyte)
        {
            // CRbyte above 6 lowers the limit from 200 Hz to 10 Hz. At 50 Hz, CRbyte 6 uses HSTAB
            // and CRbyte 7 does not. Both limits are exclusive.
            return (CRbyte > 6 ? frequency < HSTABMaxFreqB : frequency < HSTABMaxFreqA);
        }

        /// <summary>
        /// One limit per current range, rising by a factor of ten; 1e9 leaves the last range
        /// without a practical limit.
        /// </summary>
        private readonly float[] _maxFreqForRange = new float[] { 0.04f, 0.4f, 4, 40, 400, 4e3f, 20e3f, 1e9f };
        /// <summary>
        /// Maximum frequency for INTAC depend on Current Range
        /// </summary>
        public override float[] MaxFreqForRange { get { return _maxFreqForRange; } }

        /// <inheritdoc/>
        public override float acCoupledMinFreq { get { return 200; } }

        /// <summary>
        /// These limits fall from entry to entry, unlike MaxFreqForRange.
        /// </summary>
        private readonly float[] _maxFreqPGAgain = new float[] { 51e3f, 3e3f, 400, 1e-9f };
        /// <summary>
        /// Maximum frequency for INTAC depend on max PGA gain to decrease Nsamples for low freq measurements (high sample time) to safe memory
        /// </summary>
        public override float[] MaxFreqPGAgain { get { return _maxFreqPGAgain; } }
        /// <summary>
        /// Part of tInt that should be residual to be able to process data in the FW
        /// </summary>
        public float IdleFraction { get { return 0.25f; } }

        /// <summary>
        /// Maximum Frequency for using the 16-bit ADC
        /// </summary>
        public int MaxFreqAD16 { get { return 10010; } }

        /// <summary>
        /// This is the only sampling rate with a setter. GetSamplingRate reads it on each call, so
        /// a change takes effect on the next frequency above MaxFreqAD16.
        /// </summary>
        private int _maxRateAD12 = 390000; // From PS4 INTAC_Calibration_-_explanation_of_process_ver_2.pdf
                                           /// <summary>
                                           /// Faster possible sampling rate for 12-bit ADC for low frequencies
                                           /// </summary>
        public int MaxRateAD12 { get { return _maxRateAD12; } set { _maxRateAD12 = value; } }

        /// <summary>
        /// Faster possible sampling rate for 16-bit ADC
        /// </summary>
        public int MaxRateAD16 { get { return 191000; } }

        /// <summary>
        /// tMuxSingleChannel for 12-bit ADC for high frequencies
        /// </summary>
        public float tSingleAD12A { get { return 0.66e-06f; } }

        /// <summary>
        /// tMuxSingleChannel for 12-bit ADC for low frequencies
        /// </summary>
        public float tSingleAD12B { get { return 1.15e-6f; } }

        /// <summary>
        /// tMuxSingleChannel for 16-bit ADC for high frequencies
        /// </summary>
        public float tSingleAD16A { get { return 1.8e-6f; } }

        /// <summary>
        /// tMuxSingleChannel for 16-bit ADC for low frequencies
        /// </summary>
        public float tSingleAD16B { get { return 2.04e-6f; } }

        /// <summary>
        /// Phase delay correction: tpdSlope16LowFreq is used under MaxLowFreqPhaseDelayCorrection
        /// (for 16-bit ADC only) (we want to check different frequencies tI)
        /// </summary>
        public double MaxLowFreqPhaseDelayCorrection
        {
            get { return 1500.0; }
        }

        /// <summary>
        /// Defaults for the low-frequency slope and offset; the setters replace them, for instance
        /// after calibration.
        /// </summary>
        private double _tpdSlope16LowFreq = -2.0709872245788573211;
        private double _tpdOffset16LowFreq = 8.860941306920722107e-006;

        /// <summary> 
        /// Phase delay correction: slope for low frequencies (for 16-bit ADC only)
        /// </summary>
        public double tpdSlope16LowFreq { get { return _tpdSlope16LowFreq; } set { _tpdSlope16LowFreq = value; } }
        /// <summary>
        /// Phase delay correction: offset for low frequencies (for 16-bit ADC only)
        /// </summary>
        public double tpdOffset16LowFreq { get { return _tpdOffset16LowFreq; } set { _tpdOffset16LowFreq = value; } }
        /// <summary>
        /// Phase delay correction: array of slopes for 16-bit ADC for different frequencies (these are adjusted after measuring frequency dependent phase error)
        /// </summary>
        public double[] tpdSlope16
        {
            //index of current range is a value of the range enum
            get { return tSineArrayAD16; }
            // The setter swaps in the caller's array by reference, and later edits to that array
            // show through here.
            set { tSineArrayAD16 = value; }
        }
        /// <summary>
        /// Phase delay correction: array of offsets for 16-bit ADC for different frequencies (these are adjusted after measuring frequency dependent phase error)
        /// </summary>
        public double[] tpdOffset16
        {
            //index of current range is a value of the range enum
            get { return tOffsetArrayAD16; }
            set { tOffsetArrayAD16 = value; }
        }

        /// <summary>
        /// Each slope array is read with its offset array at the same range index, so keep the
        /// pairs the same length. The 16-bit tables hold 30 entries and the 12-bit tables 10.
        /// </summary>
        private double[] tSineArrayAD16 = new double[] { 0, 0, -1.5031002759933472, -2.0690038204193115, -2.015393018722534, -2.013974905014038, -2.0612971782684326, -2.2444725036621094, -2.113081216812134, -2.109269857406616, -2.134251832962036, -2.16597843170166, -2.1653361320495605, -2.176300287246704, -2.2544994354248047, -1.880746841430664, -2.2045981884002686, -2.2112114429473877, -2.2709200382232666, -2.1624042987823486, -2.2732253074645996, -2.3496081829071045, -2.2580277919769287, -1.9860600233078003, -2.4471917152404785, -2.210334062576294, -2.4923501014709473, -1.8824779987335205, -2.314624547958374, -2.2152135372161865 };
        private double[] tOffsetArrayAD16 = new double[] { 0, 0, 5.739888820244232e-06, 9.190267519443296e-06, 8.833661013341043e-06, 8.824865290080197e-06, 9.069030056707561e-06, 1.0093484888784587e-05, 9.368986866320483e-06, 9.307729669671971e-06, 9.437001608603168e-06, 9.614044756744988e-06, 9.615987437427975e-06, 9.674989996710792e-06, 1.0076792023028247e-05, 8.100136255961843e-06, 9.780384971236344e-06, 9.861462785920594e-06, 1.0182147889281623e-05, 9.573759598424658e-06, 1.0153799848922063e-05, 1.0584767551335972e-05, 1.0069917152577545e-05, 8.611974408267997e-06, 1.1076336704718415e-05, 9.779307220014744e-06, 1.1318024007778149e-05, 8.097176760202274e-06, 1.0381709216744639e-05, 9.805676199903246e-06 };


        private double[] tSineArrayAD12 = new double[] { -1.2852692604064941, -1.3529795408248901, -1.4337857961654663, -1.4338470697402954, -1.5531463623046875, -1.467287302017212, -1.0189658403396606, -1.5309358835220337, -1.5047715902328491, -2.0151851177215576 };
        private double[] tOffsetArrayAD12 = new double[] { 2.307895329067833e-006, 2.6826678549696226e-006, 2.9848672511434415e-006, 3.0425976547121536e-006, 3.3855767469503917e-006, 3.1801014301890973e-006, 2.0575380403897725e-006, 3.3625983633100986e-006, 3.2970910979202017e-006, 4.568619715428213e-006 };

        /// <summary>
        /// Phase delay correction: array of slopes for 12-bit ADC for different frequencies (these are adjusted after measuring frequency dependent phase error)
        /// </summary>
        public double[] tpdSlope12
        {
            //index of current range is a value of the range enum
            get { return tSineArrayAD12; }
            set { tSineArrayAD12 = value; }
        }
        /// <summary>
        /// Phase delay correction: array of offsets for 12-bit ADC for different frequencies (these are adjusted after measuring frequency dependent phase error)
        /// </summary>
        public double[] tpdOffset12
        {
            //index of current range is a value of the range enum
            get { return tOffsetArrayAD12; }
            set { tOffsetArrayAD12 = value; }
        }

        /// <summary>
        /// Instrument delay between identical signals - 0 Ω impedance - after return signal detected
        /// </summary>
        public float tDAOverhead12 { get { return 0.0000023f; } }

        /// <summary>
        /// Instrument delay between identical signals - 0 Ω impedance - after return signal detected
        /// </summary>
        public float tDAOverhead16 { get { return 0.0000029f; } }

        /// <summary>
        /// Instrument delay between identical signals - 0 Ω impedance - after return signal detected
        /// </summary>
        public float GetDAOverhead(float frequency)
        {
            // GetDAOverhead, GettSingleADConversion and GetSamplingRate all switch on MaxFreqAD16
            // with the same inclusive test. 10010 Hz and below use the 16-bit values, above that
            // the 12-bit ones. Moving the limit moves all three together.
            return (frequency <= MaxFreqAD16 ? tDAOverhead16 : tDAOverhead12);
        }
        /// <summary>
        /// Signal averaging time, get tMuxSingleChannel at the correct frequency
        /// </summary>
        public float GettSingleADConversion(float frequency)
        {
            // This takes the B conversion times for both ADCs; the A times are not read here.
            return (frequency <= MaxFreqAD16 ? tSingleAD16B : tSingleAD12B);
        }
        /// <summary>
        /// Get the corresponding 12/16-bit sampling rate depend on the frequency
        /// </summary>
        public override int GetSamplingRate(float frequency)
        {
            return (frequency <= MaxFreqAD16 ? MaxRateAD16 : MaxRateAD12);
        }
        /// <summary>
        /// Get the number of ADC conversions that fit in tIntac at the given frequency,
        /// after subtracting the overhead and idle time
        /// </summary>
        public ushort GetNadc(float frequency, float tIntac)
        {
            ushort nadc;
            //subtract overhead and idle time
            float tIntac_eff = tIntac * (1.0f - IdleFraction) - GetDAOverhead(frequency);
            float adcsubintervalav = GettSingleADConversion(frequency);

            // Clamp the ratio to the ushort range before converting. A ratio of exactly 65535
            // reaches the final else and gives 65535.
            if (tIntac_eff / adcsubintervalav > UInt16.MaxValue)
                nadc = UInt16.MaxValue;
            else if (!(tIntac_eff / adcsubintervalav >= UInt16.MaxValue))
                nadc = (tIntac_eff / adcsubintervalav <= 0.0f ? (ushort)0 : Convert.ToUInt16((tIntac_eff / adcsubintervalav)));
            else
                nadc = UInt16.MaxValue;

            // Always return at least one conversion, even when tIntac is shorter than the overhead
            // and the ratio is zero or negative.
            if (nadc < 1.0)
                nadc = 1;

            return nadc;
        }

        /// <summary>
        /// This table falls by a factor of ten per entry and is also returned as
        /// MaxFreqCFFilterADC. It has 11 entries, the same count as _calibFilterCFFreq0Defaults.
        /// </summary>
        private readonly float[] _maxFreqCFFilter = new float[] { 35.0e4f, 35.0e3f, 3.5e3f, 3.5e2f, 35f, 3.5f, 0.35f, 0.035f, 0.0035f, 0.00035f, 0.00009f };
        /// <inheritdoc/>
        public override float[] MaxFreqCFFilter { get { return _maxFreqCFFilter; } }
        /// <inheritdoc/>
        public override float[] MaxFreqCFFilterADC { get { return MaxFreqCFFilter; } }

        /// <summary>
        /// Four entries, matching the four values GetFilterACByte can return.
        /// </summary>
        private readonly double[] _calibFilterAcFreq0Defaults = new double[] { 3, 122, 3135, 18e4 };
        /// <summary>
        /// Four entries, the same count as _maxFreqPGAgain.
        /// </summary>
        private readonly double[] _calibPGAGainFreq0Defaults = new double[] { 1e9, 50e4, 5e4, 1e4 };
        private readonly double[] _calibFilterCFFreq0Defaults = new double[] { 1e9, 1e9, 95e3, 31e3, 4570, 474, 47, 4.7, 0.47, 0.047, 0.0047 };

        /// <summary>
        /// Used when calibrating
        /// </summary>
        public double[] CalibFilterAcFreq0Defaults { get { return _calibFilterAcFreq0Defaults; } }
        /// <summary>
        /// Used when calibrating
        /// </summary>
        public double CalibHSTABFreq0Default { get { return 1793.0; } }
        /// <summary>
        /// Used when calibrating
        /// </summary>
        public double CalibAcCoupledFreq0Default { get { return 2.7; } }
        /// <summary>
        /// Used when calibrating
        /// </summary>
        public double[] CalibPGAGainFreq0Defaults { get { return _calibPGAGainFreq0Defaults; } }
        /// <summary>
        /// Used when calibrating
        /// </summary>
        public double[] CalibFilterCFFreq0Defaults { get { return _calibFilterCFFreq0Defaults; } }

        /// <summary>
        /// //improves performance at low frequencies, but can lower performance at sine frequencies around the filter switching points.
        /// </summary>
        public bool UseCorrectionPhaseDelay { get; set; }
        /// <summary>
        /// Flag
        /// </summary>
        public bool UseFreq0FilterAc { get; set; }
        /// <summary>
        /// Flag
        /// </summary>
        public bool UseFreq0HSTAB { get; set; }
        /// <summary>
        /// Flag
        /// </summary>
        public bool UseFreq0ACcoupled { get; set; }
        /// <summary>
        /// Flag
        /// </summary>
        public bool UseFreq0PGAgain { get; set; }
        /// <summary>
        /// Flag
        /// </summary>
        public bool UseFreq0FilterCF { get; set; }
    }
}
