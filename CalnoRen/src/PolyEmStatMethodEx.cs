/*
 * Keeps per-channel settings for extra working electrodes attached to a parent Method: a mode,
 * current-range limits, a potential and three calibration coefficients per channel. Every array is
 * sized from N_BIPOT_CHANNELS when the instance is created. The constructor seeds each channel's
 * ranges from the parent's Ranging, and the setters report changes to the parent as "PolyStat".
 * WriteSettings turns the arrays into three comma-separated strings, and ParseSettings reads one
 * of them back per key. GetBipotMethod then builds a separate Method for one channel that carries
 * that channel's potential, ranges and mode.
 */
using System.Diagnostics;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System;
using System.Globalization;
using System.IO;


namespace CalnoRen
{
    public class PolyEmStatMethodEx
    {
        /// <summary>
        /// The underlying ints are what WriteSettings stores under "krm" and what ParseSettings
        /// casts back.
        /// </summary>
        public enum enumEMode : int
        {
            constant=0,
            offset = 1
        }

        public struct CalibrationCurveValues{
            public float Coefficient1;
            public float Coefficient2;
            public float Coefficient3;
        }

        /// <summary>
        /// Every channel starts as constant (0), because a new enum array is zero-filled.
        /// </summary>
        public PolyEmStatMethodEx.enumEMode[] PolyStatMode = new PolyEmStatMethodEx.enumEMode[PolyEmStatMethodEx.N_BIPOT_CHANNELS];

        public AutoRanging[] SelectedRange = new AutoRanging[PolyEmStatMethodEx.N_BIPOT_CHANNELS];

        public readonly float[] WEPotential = new float[PolyEmStatMethodEx.N_BIPOT_CHANNELS];

        public PolyEmStatMethodEx.CalibrationCurveValues[] CalibrationValues = new PolyEmStatMethodEx.CalibrationCurveValues[PolyEmStatMethodEx.N_BIPOT_CHANNELS];

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Method parent;

        /// <summary>
        /// The arrays above read this value when each instance is created, so changing it later
        /// does not resize existing instances.
        /// </summary>
        public static int N_BIPOT_CHANNELS = 3;

        /// <summary>
        /// A null parent throws on parent.Ranging before the field is assigned. When the parent has
        /// no Ranging, each channel keeps the defaults of a new AutoRanging.
        /// </summary>
        public PolyEmStatMethodEx(Method parent)
        {
            for (int i = 0; i < PolyEmStatMethodEx.N_BIPOT_CHANNELS; i++)
            {
                this.SelectedRange[i] = new AutoRanging();
                bool flag = parent.Ranging != null;
                if (flag)
                {
                    this.SelectedRange[i].MinimumCurrentRange = parent.Ranging.MinimumCurrentRange;
                    this.SelectedRange[i].MaximumCurrentRange = parent.Ranging.MaximumCurrentRange;
                    this.SelectedRange[i].StartCurrentRange = parent.Ranging.StartCurrentRange;
                }


                this.WEPotential[i] = 0.0f; 
                this.CalibrationValues[i].Coefficient1 = 0.0f; 
                this.CalibrationValues[i].Coefficient2 = 0.0f; 
                this.CalibrationValues[i].Coefficient3 = 0.0f;
            }

            this.parent = parent;
        }

        /// <summary>
        /// An iChannel outside 0..N_BIPOT_CHANNELS-1 throws IndexOutOfRangeException before the
        /// parent is notified.
        /// </summary>
        public void SetEMode(int iChannel, PolyEmStatMethodEx.enumEMode mode)
        {
            this.PolyStatMode[iChannel] = mode;
            this.parent.OnPropertyChanged("PolyStat");
        }
        public void SetWEPotential(int index, float value)
        {
            this.WEPotential[index] = value;
            this.parent.OnPropertyChanged("PolyStat");
        }

        internal void WriteSettings(TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, "polyStat");
            string csvPotentials = string.Empty;
            string csvModes = string.Empty;
            string csvCalibration = string.Empty;
            for (int i = 0; i < PolyEmStatMethodEx.N_BIPOT_CHANNELS; i++)
            {
                // Each channel adds its own entry followed by a trailing comma, for example
                // potential 0.5 with range bytes 3, 6 and 4 gives "0.5|3|6|4,".
                csvPotentials += string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3},", this.WEPotential[i], this.SelectedRange[i].MinimumCurrentRange.CRbyte, this.SelectedRange[i].MaximumCurrentRange.CRbyte, this.SelectedRange[i].StartCurrentRange.CRbyte);
                csvModes += string.Format(CultureInfo.InvariantCulture, "{0},", (int)this.PolyStatMode[i]);
                csvCalibration += string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2},", this.CalibrationValues[i].Coefficient1, this.CalibrationValues[i].Coefficient2, this.CalibrationValues[i].Coefficient3);

            }
            ValueTextHelper.WriteNamedText(tw, "wes", csvPotentials);
            ValueTextHelper.WriteNamedText(tw, "krm", csvModes);
            ValueTextHelper.WriteNamedText(tw, "calibration", csvCalibration);
        }

        /// <summary>
        /// n counts every comma-separated part, empty ones included, so entry n always maps to
        /// channel n. The trailing empty part written by WriteSettings is skipped, but a non-empty
        /// part beyond the last channel would index past the arrays.
        /// </summary>
        internal void ParseSettings(string csvData, string key)
        {
            int n =0;
            foreach (string part in csvData.Split(new char[] { ',' }))
            {
                if (key == "krm" && part.Length > 0)
                {
                    // TryParse overwrites this 1 even when it fails, setting 0, so an unreadable
                    // mode becomes constant.
                    int mode = 1;
                    int.TryParse(csvData.Split(new char[] { ',' })[n], out mode);
                    this.PolyStatMode[n] = (PolyEmStatMethodEx.enumEMode)mode;
                }
                else
                {
                    string[] wes = part.Split(new char[] { '|' });
                    // A part with fewer than three '|' fields is ignored, and that channel keeps
                    // its current values.
                    if (wes.Length > 2)
                    {
                        switch (key)
                        {
                            case "wes":
                                {
                                    float.TryParse(wes[0], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out this.WEPotential[n]); // wePotential
                                    // These use the current culture, and a failed parse yields 0.
                                    sbyte.TryParse(wes[1], out sbyte crbMin);
                                    sbyte.TryParse(wes[2], out sbyte crbMax);
                                    // An older three-field entry has no start range, so the start
                                    // range falls back to the maximum.
                                    sbyte crb3 = crbMax;
                                    if (wes.Length > 3)
                                    {
                                        sbyte.TryParse(wes[3], out crb3);
                                    }

                                    // A fresh AutoRanging replaces the channel's object, so other
                                    // references to the old one keep the old ranges.
                                    this.SelectedRange[n] = new AutoRanging();
                                    this.SelectedRange[n].MinimumCurrentRange = CurrentRange.FromCRByte(crbMin);
                                    this.SelectedRange[n].MaximumCurrentRange = CurrentRange.FromCRByte(crbMax);
                                    this.SelectedRange[n].StartCurrentRange = CurrentRange.FromCRByte(crb3);
                                    break;
                                }
                            case "calibration":
                                {
                                    this.CalibrationValues[n].Coefficient1 = ValueTextHelper.ParseFloat(wes[0]);
                                    this.CalibrationValues[n].Coefficient2 = ValueTextHelper.ParseFloat(wes[1]);
                                    this.CalibrationValues[n].Coefficient3 = ValueTextHelper.ParseFloat(wes[2]);
                                    break;
                                }
                        }
                    }
                }
                n++;
            }
        }
        /// <summary>
        /// A channel in constant mode under a Pulse or SquareWave parent gets a new
        /// AmperometricDetection. Every other case gets a copy of the parent. If that copy is
        /// itself an AmperometricDetection, the amperometric setup below also runs.
        /// </summary>
        public Method GetBipotMethod(int iBP, DeviceCapabilities capabilities)
        { 
            Method method = null;
            bool hasAmpChanges = this.PolyStatMode[iBP] == 0 && (parent is Pulse || parent is SquareWave);
            if (hasAmpChanges)
            {
                method = new AmperometricDetection();
            }
            else
            {
                Method.CopyMethod(this.parent, ref method);
            }

            AmperometricDetection amp = method as AmperometricDetection;
            if (amp != null)
            {
                amp.ConditioningPotential = parent.PolyEmStat.WEPotential[iBP];
                amp.ConditioningTime = parent.ConditioningTime;
                amp.DepositionPotential = parent.PolyEmStat.WEPotential[iBP];
                amp.DepositionTime = parent.DepositionTime;
                amp.EquilibrationTime = parent.EquilibrationTime;
                // The run time is what remains of the parent's estimated duration after the
                // pretreatment times, for example 30 - 5 - 3 - 2 = 20.
                amp.RunTime = parent.GetMinimumEstimatedMeasurementDuration(capabilities) - amp.ConditioningTime - amp.DepositionTime - amp.EquilibrationTime;
                // The interval is the reciprocal of the parent's point rate, so 10 points per
                // second gives 0.1.
                amp.IntervalTime = 1 / (float)parent.GetPointsPerSecond(capabilities);
                amp.Potential = parent.PolyEmStat.WEPotential[iBP];
            }

            // These steps apply to both branches, so each channel's method always takes its own
            // ranges rather than the parent's.
            method.Ranging.MinimumCurrentRange = parent.PolyEmStat.SelectedRange[iBP].MinimumCurrentRange;
            method.Ranging.MaximumCurrentRange = parent.PolyEmStat.SelectedRange[iBP].MaximumCurrentRange;
            method.Ranging.StartCurrentRange = parent.PolyEmStat.SelectedRange[iBP].StartCurrentRange;
            // The stored potential is negated here, so 0.2 becomes -0.2.
            method.BiPotPotential = -parent.PolyEmStat.WEPotential[iBP];
            method.EMode = PolyStatMode[iBP];
            method.IsMainWE = false;

            return method;
        }
    }
}
