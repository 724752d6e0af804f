using System;

namespace CalnoRen.Devices
{
    /// <summary>
    /// Contains EIS settings related to EmStat Pico hardware
    /// </summary>
    public class EISSettingsPS4 : EISSettings
    {
        private readonly float fMaxFreqACcoupling; //Hz
        /// <summary>
        /// Frequency bounds for filters Rcal low pass, low pass 1, low pass 2, band pass at an OUMUX setting of 000b
        /// </summary>
        private readonly float[] fMaxFreqCFFilter = new float[] { 0.318f, 3.18f, 31.8f, 318f, 3180f, 31800f, 318000f, 965000f };
        /// <summary>
        /// Frequency bounds ADC filters Rcal low pass, low pass 1, low pass 2, band pass at an OUMUX setting of 000b
        /// </summary>
        private readonly float[] fMaxFreqCFFilterADC = new float[] { 0.0818f, 0.818f, 8.18f, 81.8f, 818f, 8180f, 81800f, 965000f };

        /// <summary>
        /// Eight range indexes, each tenfold above the previous from 0.1 Hz to 100 kHz, then 2 MHz
        /// for the last one.
        /// </summary>
        private readonly float[] fMaxFreqforRange = new float[] { (float)0.1, 1, 10, 100, 1000, 10000, 100000, 2000000 };

        /// <summary>
        /// Index 0 is positive infinity, so that gain setting never limits frequency. The other
        /// entries cap it at 100 kHz, 50 kHz and 10 kHz.
        /// </summary>
        private readonly float[] fMaxFreqPGAgain = new float[] { float.PositiveInfinity, 100e3f, 50e3f, 10e3f };

        /// <summary>
        /// Whether to use the correction data for current ranges.
        /// </summary>
        public bool UseCorrectionCurrentRange { get; set; }

        /// <summary>
        /// Whether to use the correction data for the cell cable.
        /// </summary>
        public bool UseCorrectionCable { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public EISSettingsPS4()
        {
            // Both corrections start off and must be enabled explicitly by the caller.
            UseCorrectionCurrentRange = false;
            UseCorrectionCable = false;
        }

        /// <summary>
        /// Gets the minimum value for the number of equilibration periods
        /// </summary>
        public override ushort MinEquilSines
        {
            // Equilibration periods are bounded from 1 to 5, matching MaxEquilSines.
            get { return 1; }
        }

        /// <summary>
        /// Gets the maximum value for the number of equilibration periods
        /// </summary>
        public override ushort MaxEquilSines
        {
            get { return 5; }
        }

        /// <summary>
        /// Gets the maximum equilibration time
        /// </summary>
        public override int MaxEquilTime
        {
            get { return 11000; }
        }

        /// <summary>
        /// Gets the minimum number of points per measurement decade.
        /// </summary>
        public override int MinPointsac
        {
            // Points per decade must stay between 8 and 4096 as given by MaxPointsac.
            get { return 8; }
        }

        /// <summary>
        /// Gets the maximum number of points per measurement decade.
        /// </summary>
        public override int MaxPointsac
        {
            get { return 4096; }
        }

        /// <summary>
        /// Gets the maximum amplitude used in the MultiD-AC measurement in Volt
        /// </summary>
        public override float MaxAmpMDAC
        {
            // 0.300 times the square root of 2, about 0.4243 V. It is recomputed on every read.
            get { return (float)(0.300 * Math.Sqrt(2)); }
        }

        /// <summary>
        /// Gets the maximum frequency for the HSTAB when DC potential is lower than ~1.9V.
        /// </summary>
        public override float HSTABMaxFreqA
        {
            get { return 200; }
        }

        /// <summary>
        /// Gets the maximum frequency for the HSTAB when DC potential is higher than ~1.9V.
        /// </summary>
        public override float HSTABMaxFreqB
        {
            get { return 10; }
        }

        /// <summary>
        /// Checks whether HSTAB should be used for this frequency.
        /// </summary>
        /// <param name="frequency">frequency in Hz.</param>
        public override bool UseHSTAB(float frequency, sbyte CRbyte)
        {
            // A CRbyte above 6 caps HSTAB at HSTABMaxFreqB (10 Hz), otherwise at HSTABMaxFreqA
            // (200 Hz). The comparison is strict, so a frequency equal to the cap does not use
            // HSTAB.
            return CRbyte > 6 ? frequency < HSTABMaxFreqB : frequency < HSTABMaxFreqA;
        }

        /// <summary>
        /// Maximum frequency for the Rcal high pass, low pass 1, 2 and 3rd order band pass filters which only depend on the sampling rate and number of points per decade.
        /// Array index order maps to <see cref="PSEIS_OUMUX"/> enum: Rcal, LP1, LP2, BP, 
        /// </summary>
        public override float[] MaxFreqCFFilter
        {
            // Returns the stored array itself, so a caller that writes into it changes the bounds
            // this instance reports afterwards.
            get { return fMaxFreqCFFilter; }
        }

        /// <summary>
        /// Maximum frequency for the Rcal high pass, low pass 1, 2 and 3rd order band pass filters which only depend on the sampling rate and number of points per decade.
        /// Array index order maps to <see cref="PSEIS_OUMUX"/> enum: Rcal, LP1, LP2, BP, 
        /// </summary>
        public override float[] MaxFreqCFFilterADC
        {
            get { return fMaxFreqCFFilterADC; }
        }

        /// <summary>
        /// Maximum frequency for the given range index
        /// </summary>
        public override float[] MaxFreqForRange
        {
            get { return fMaxFreqforRange; }
        }

        /// <summary>
        /// Max frequency for the low pass filter for AC coupled signals.
        /// </summary>
        public override float acCoupledMinFreq
        {
            get { return fMaxFreqACcoupling; }
        }

        /// <summary>
        /// Maximum frequency for the PGA gain bits. Array index maps to CRbit.
        /// </summary>
        public override float[] MaxFreqPGAgain
        {
            get { return fMaxFreqPGAgain; }
        }
    }
}
