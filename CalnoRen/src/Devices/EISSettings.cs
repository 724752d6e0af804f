using System;

namespace CalnoRen.Devices
{
    /// <summary>
    /// Impedance measurement limits of an instrument: equilibration, points per sine, the
    /// frequency limits per current range and the cut-off frequencies of its filters.
    /// </summary>
    public abstract class EISSettings
    {
        protected EISSettings()
        {
        }

        public abstract ushort MinEquilSines { get; }
        public abstract ushort MaxEquilSines { get; }
        public abstract int MaxEquilTime { get; }
        public abstract int MinPointsac { get; }
        public abstract int MaxPointsac { get; }
        public abstract float MaxAmpMDAC { get; }
        public abstract float HSTABMaxFreqA { get; }
        public abstract float HSTABMaxFreqB { get; }
        public abstract bool UseHSTAB(float frequency, sbyte CRbyte);
        public abstract float[] MaxFreqForRange { get; }
        public abstract float acCoupledMinFreq { get; }
        public abstract float[] MaxFreqPGAgain { get; }
        public abstract float[] MaxFreqCFFilter { get; }
        public abstract float[] MaxFreqCFFilterADC { get; }
        public virtual int GetSamplingRate(float frequency) => (int)Math.Ceiling(frequency * MaxPointsac);

        /// <summary>
        /// Fraction of the ADC span below which a sine is measured with too little resolution.
        /// </summary>
        public virtual float LowResolutionADC => 0.05f;

        /// <summary>
        /// Fraction of the ADC span above which a sine is measured with full resolution.
        /// </summary>
        public virtual float HighResolutionADC => 0.5f;

        /// <summary>Phase shift window (degrees) a frequency-0 calibration result must fall in.</summary>
        public virtual double CalibFreq0MinPhaseshift => -90.0;
        public virtual double CalibFreq0MaxPhaseshift => 90.0;

        /// <summary>
        /// Highest PGA gain setting usable at the frequency: the last gain whose frequency limit
        /// lies at or above it (0 when none does).
        /// </summary>
        public int GetMaxPGAgain(float frequency, CurrentRange currentRange)
        {
            int gain = 0;
            for (int i = 0; i < MaxFreqPGAgain.Length; i++)
                if (MaxFreqPGAgain[i] >= frequency)
                    gain = i;
            return gain;
        }

        /// <summary>First address and size (bytes) of the EIS calibration block in the instrument's system EEPROM.</summary>
        public virtual int StartAddr => 0x100;
        public virtual int Length => 64;

        private byte[] eepromData;

        /// <summary>The calibration block as last read from, or to be written to, the EEPROM.</summary>
        public byte[] EEPROMData => eepromData ?? (eepromData = new byte[Length]);

        /// <summary>Highest frequency the current range (by CR byte) can measure.</summary>
        public float GetMaxFreqForRange(int crByte) => MaxFreqForRange[Math.Max(0, Math.Min(MaxFreqForRange.Length - 1, crByte))];

        /// <summary>Lowest current range (CR byte) that can measure the frequency.</summary>
        public sbyte GetCurrentRangeForFreq(double frequency)
        {
            for (int i = 0; i < MaxFreqForRange.Length; i++)
                if (MaxFreqForRange[i] >= frequency)
                    return (sbyte)i;
            return (sbyte)(MaxFreqForRange.Length - 1);
        }

        /// <summary>
        /// Setting of the cut-off filter for a frequency: the first filter whose cut-off lies at or
        /// above it, counted from the filter of the current range (CR byte) on.
        /// </summary>
        public byte GetFilterCFByte(float frequency, sbyte crByte, bool adc = false)
        {
            float[] cutoffs = adc ? MaxFreqCFFilterADC : MaxFreqCFFilter;
            int i = Math.Max(0, Math.Min(cutoffs.Length - 1, (int)crByte));
            while (i < cutoffs.Length - 1 && cutoffs[i] < frequency)
                i++;
            return (byte)i;
        }
    }
}
