/*
 * Stores the PS4 EIS calibration: one RC low-pass cutoff frequency per current range and one cable
 * cutoff. It moves these values to and from EEPROM and uses them to correct measured impedance.
 * The constructor seeds the ranges, the Read methods load values from EEPROM starting at 0x30,
 * ParseResult step 100 fills CableFreq0, and the Write methods store values in the same layout.
 * CorrectMeasuredValue corrects in a fixed order: first the range low-pass, then the fitted
 * correction in CalibratePS4 when the static switch is on, then a phase correction for the PGA
 * input capacitance.
 */
using CalnoRen.Calculations;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace CalnoRen.Calibration
{
    /// <summary>
    /// Range-specific corrections are chosen by the current range's CRbyte, and hardware-specific
    /// corrections by hwRevision.
    /// </summary>
    public class EISCalibrationPS4 : EISCalibration
    {
        /// <summary>
        /// Keys go in as 5 then 7, and the EEPROM methods walk the dictionary in that order. Adding
        /// a key here therefore adds three EEPROM words and moves the cable value's address up by
        /// three.
        /// </summary>
        public EISCalibrationPS4(EISSettings eisSettings) : base(eisSettings)
        {
            CRFreq0.Add(5, 1.330746e+06);
            CRFreq0.Add(7, 1.330746e+06);
        }

        /// <summary>
        /// Starts at 0. It is filled only by the EEPROM read methods or by calibration step 100 in
        /// ParseResult.
        /// </summary>
        public double CableFreq0;
        /// <summary>
        /// Maps a current-range CRbyte to the cutoff frequency passed to MathFunctions.RCLowPass.
        /// Only ranges present as keys get the low-pass correction.
        /// </summary>
        public Dictionary<int, double> CRFreq0 = new Dictionary<int, double>();

        public static bool PS4EISCALIBRATION = true;
        public static bool PS4EISCALIBRATION2 = false;
        public double[] CRCaps = new double[] { 1E-12, 1E-12, 1E-12, 1E-12, 1E-12, 4.7E-12, 4.7E-12, 4.7E-12 };
        public double[] CRResistances = new double[] { 1E+9, 1E+8, 1E+7, 1E+6, 1E+5, 1E+4, 1E+3, 0.2E+3 };

        /// <summary>
        /// Yields null when Settings is another EISSettings subtype. CorrectMeasuredValue
        /// dereferences it without a check.
        /// </summary>
        public EISSettingsPS4 EISSettingsPS4
        {
            get { return Settings as EISSettingsPS4; }
        }

        /// <summary>
        /// Converts the double to 2 UShorts and one UShort with the magnitude.
        /// </summary>
        public void DoubleToUInt16(double val, out ushort valHigh, out ushort valLow, out ushort magnitude)
        {
            // The mantissa is scaled so it gets as close to Int32.MaxValue as truncation allows.
            // Example: for val 1.330746e6, 9.332 - 6.124 = 3.208, which truncates to mag 3.
            short mag = (short)(Math.Log10(Int32.MaxValue) - Math.Log10(val));
            // Adding 2^31 (subtracting Int32.MinValue) shifts the signed range into UInt32.
            // Example: 1330746000 + 2147483648 = 3478229648, which is then split into a high word
            // and a low word.
            UInt32 tempval = (UInt32)((long)(val * Math.Pow(10, mag)) - Int32.MinValue);
            valHigh = (ushort)(tempval >> 16);
            valLow = (ushort)(tempval);
            // The exponent is stored with a 32768 bias so that negative exponents fit in a ushort.
            // Example: 3 + 32768 = 32771.
            magnitude = (ushort)(mag - short.MinValue);
        }

        public double UInt16ToDouble(ushort valHigh, ushort valLow, ushort magnitude)
        {
            //Datatypes are unsigned so that shifting has no sign problems
            double val = (UInt32)((valHigh << 16) + valLow) + (long)Int32.MinValue;
            // Removes the bias and divides by the power of ten. Example: 3478229648 - 2147483648 =
            // 1330746000, and 1330746000 / 10^(32771 - 32768) = 1330746.
            val /= Math.Pow(10, magnitude + short.MinValue);
            return val;
        }

        /// <summary>
        /// Expects a ClientConnectionPS4. Each value takes three consecutive words (high, low,
        /// magnitude). With the default keys, range 5 uses 0x30–0x32, range 7 uses 0x33–0x35 and
        /// the cable uses 0x36–0x38.
        /// </summary>
        public override void ReadValuesFromEEPROM(ClientConnection clientConnection)
        {
            ClientConnectionPS4 cc = clientConnection as ClientConnectionPS4;
            //Current Ranging
            byte address = 0x30;
            // Iterating a snapshot of the keys lets the loop assign into CRFreq0 without
            // enumerating the dictionary while it changes.
            foreach (int crb in CRFreq0.Keys.ToArray())
            {
                // C# evaluates arguments left to right, so the three post-increments read the
                // high, low and magnitude words in address order.
                double corrValue = UInt16ToDouble(cc.ReadEeprom(address++), cc.ReadEeprom(address++), cc.ReadEeprom(address++));
                CRFreq0[crb] = corrValue;
            }

            //Cable detection
            CableFreq0 = UInt16ToDouble(cc.ReadEeprom(address++), cc.ReadEeprom(address++), cc.ReadEeprom(address++));
        }

        /// <summary>
        /// Same layout and order as the synchronous read. Each word is awaited before the next
        /// address is read.
        /// </summary>
        public override async Task ReadValuesFromEEPROMAsync(ClientConnection clientConnection)
        {
            ClientConnectionPS4 cc = clientConnection as ClientConnectionPS4;
            //Current Ranging
            byte address = 0x30;
            foreach (int crb in CRFreq0.Keys.ToArray())
            {
                double corrValue = UInt16ToDouble(await cc.ReadEepromAsync(address++), await cc.ReadEepromAsync(address++), await cc.ReadEepromAsync(address++));
                CRFreq0[crb] = corrValue;
            }
            //Cable detection
            CableFreq0 = UInt16ToDouble(await cc.ReadEepromAsync(address++), await cc.ReadEepromAsync(address++), await cc.ReadEepromAsync(address++));
        }

        /// <summary>
        /// Must mirror ReadValuesFromEEPROM exactly. Range values come first, in dictionary order,
        /// from 0x30 onward, and the cable value comes after them.
        /// </summary>
        public override void WriteAllValuesToEEPROM(ClientConnection clientConnection)
        {
            ClientConnectionPS4 cc = clientConnection as ClientConnectionPS4;

            //Current Ranging
            byte address = 0x30;
            //save the correction corrections
            ushort valHigh, valLow, magnitude;
            // Values enumerate in the same order as Keys, so each range's three words land where
            // the read loop looks for that key.
            foreach (double corrValue in CRFreq0.Values)
            {
                DoubleToUInt16(corrValue, out valHigh, out valLow, out magnitude);
                cc.WriteEeprom(address++, valHigh);
                cc.WriteEeprom(address++, valLow);
                cc.WriteEeprom(address++, magnitude);
            }

            //Cable detection
            DoubleToUInt16(CableFreq0, out valHigh, out valLow, out magnitude);
            // The cable value follows directly after the last range value.
            cc.WriteEeprom(address++, valHigh);
            cc.WriteEeprom(address++, valLow);
            cc.WriteEeprom(address++, magnitude);
        }

        /// <summary>
        /// Async twin of WriteAllValuesToEEPROM with the identical address layout. The writes are
        /// awaited one at a time, so the order is preserved.
        /// </summary>
        public override async Task WriteAllValuesToEEPROMAsync(ClientConnection clientConnection)
        {
            ClientConnectionPS4 cc = clientConnection as ClientConnectionPS4;

            //Current Ranging
            byte address = 0x30;
            //save the correction corrections
            ushort valHigh, valLow, magnitude;
            foreach (double corrValue in CRFreq0.Values)
            {
                DoubleToUInt16(corrValue, out valHigh, out valLow, out magnitude);
                await cc.WriteEepromAsync(address++, valHigh);
                await cc.WriteEepromAsync(address++, valLow);
                await cc.WriteEepromAsync(address++, magnitude);
            }
            //Cable detection
            DoubleToUInt16(CableFreq0, out valHigh, out valLow, out magnitude);
            await cc.WriteEepromAsync(address++, valHigh);
            await cc.WriteEepromAsync(address++, valLow);
            await cc.WriteEepromAsync(address++, magnitude);
        }

        /// <summary>
        /// Returns an empty string, so no calibration values appear in the text output.
        /// </summary>
        public override string GetValuesAsString()
        {
            string output = string.Empty;
            return output;
        }


        /// <summary>
        /// The defaults are whatever the constructor seeds: ranges 5 and 7 at 1.330746e+06 and
        /// CableFreq0 at 0. The new instance shares this instance's Settings object.
        /// </summary>
        public override EISCalibration GetDefaultValues(DeviceCapabilities capabilities)
        {
            EISCalibrationPS4 calibrationSettings = new EISCalibrationPS4(Settings);

            return calibrationSettings;
        }

        public override bool ValidateAllValues(ClientConnection clientConnection)
        {
            return true;
        }

        /// <summary>
        /// Returns false with result 0 and an empty message when the data has no points or the step
        /// is not handled.
        /// </summary>
        public override bool ParseResult(Plottables.EISData eisData, int calibrationStep, out double result, out string message)
        {
            bool valid = false;
            message = string.Empty;
            result = 0;

            if (eisData.NPoints <= 0)
                return false;

            switch (calibrationStep)
            {
                // Step 100 is the only handled step. Its result is stored in CableFreq0 only when
                // TryCalcLowPassFreq0 reports success.
                case 100:
                    valid = TryCalcLowPassFreq0(eisData, out result);
                    if (valid)
                        CableFreq0 = result;
                    break;

                default:
                    break;
            }

            return valid;
        }

        /// <summary>
        /// Changes only the ref parameters. URe is a value parameter, so the adjustment made to it
        /// here stays local to this call.
        /// </summary>
        public override void CorrectMeasuredValue(ImpedimetricIterationMethodBase method, int hwRevision, ref double Zre, ref double Zim, double URe, double UIm, double IRe, double IIm, ref double phase, ref double Z)
        {
            // When any calibration type other than None is set, this returns at once and leaves
            // every ref value as the caller passed it.
            if (ImpedimetricMeasurementBase.CalibrationType != (int)ImpedimetricMeasurementBase.CalibrationTypes.None)
                return;

            //Current Ranging:
            if (EISSettingsPS4.UseCorrectionCurrentRange && CRFreq0.ContainsKey(method.Ranging.CurrentRange.CRbyte))
            {
                //Calculate the low pass
                MathFunctions.RCLowPass(method.Frequency, CRFreq0[method.Ranging.CurrentRange.CRbyte], out double phase_corr, out double amp_corr);
                // The low-pass correction subtracts the filter's phase and divides Z by its
                // amplitude response (multiplying by the inverse).
                phase -= phase_corr;
                amp_corr = 1 / amp_corr;
                // With PS4EISCALIBRATION on, Z is overwritten in the next block, so only this
                // phase change carries forward.
                Z = Z * amp_corr;
            }
            if (PS4EISCALIBRATION)
            {
                // Real part of the current scaled by 0.3 is subtracted from the real part of the
                // voltage before the division.
                URe -= IRe * 0.3;
                var u = new Complex(URe, UIm);
                var i = new Complex(IRe, IIm);
                var g = Complex.Divide(u, i);
                // Z becomes the magnitude of U/I. Zre and Zim are set only by CalibratePS4, and
                // only for ranges 3 to 7.
                Z = g.Magnitude;
                CalibratePS4(method, hwRevision, ref Z, ref Zre, ref Zim, ref phase);

            }
            // EIS PGA
            if (method.PGAgain == 2)
            {
                //correction of input capacitance
                double r = 1796;
                // The phase of r/(1 + j·2π·f·C·r) with negative C equals atan(2π·f·|C|·r), so r's
                // magnitude has no effect. Example: at 1 MHz, x = 2π·1e6·1.484e-11·1796 ≈ 0.167,
                // and the phase is lowered by about 9.5 degrees.
                var resistances = r * (Complex)((Complex)1 / ((Complex)1 + Complex.ImaginaryOne * (Complex)2 * Math.PI * (Complex)method.Frequency * (Complex)(-1.484e-11) * (Complex)r));
                phase -= resistances.Phase * 180 / Math.PI;
            }
            else if (method.PGAgain == 3)
            {
                //correction of input capacitance
                double r = 1796;
                // Same form with a tenfold larger capacitance. At 1 MHz, x ≈ 1.70, so about 59.5
                // degrees is subtracted. Only the phase changes here; Z, Zre and Zim keep their
                // earlier values.
                var resistances = r * (Complex)((Complex)1 / ((Complex)1 + Complex.ImaginaryOne * (Complex)2 * Math.PI * (Complex)method.Frequency * (Complex)(-1.507e-10) * (Complex)r));

                phase -= resistances.Phase * 180 / Math.PI;
            }
        }

        /// <summary>
        /// Works in log10 space: lM is the log of the magnitude and lF the log of the frequency,
        /// and phase is in degrees. For CRbyte values outside 3 to 7 nothing matches, so all ref
        /// values are returned unchanged.
        /// </summary>
        private void CalibratePS4(ImpedimetricIterationMethodBase method, int hwRevision, ref double magnitude, ref double Zre, ref double Zim, ref double phase)
        {
            double lM = Math.Log10(magnitude), lF = Math.Log10(method.Frequency);

            if (method.Ranging.CurrentRange.CRbyte == 7)
            {
                // Range 7 is the only range whose coefficients depend on hwRevision. Revision 1
                // uses one set and every other revision uses the second set.
                if (hwRevision == 1)
                {
                    lM = Math.Log10(magnitude); lF = Math.Log10(method.Frequency);
                    double amp = 1186.464958565256, posX = 7.554303411792848, posY = 0.330522754625789, sigX = 0.50983988484499, sigY = 0.326395241549198;
                    // Each term is a 2D Gaussian in (lF, lM): it equals amp at (posX, posY) and
                    // decays with widths sigX and sigY. The two terms are summed.
                    double dummyLoadReal = amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                    amp = -87.66061981097053; posX = 7.70622524833283; posY = 6.535265829780924; sigX = 0.673768253972109; sigY = 0.832237632196726;
                    dummyLoadReal += amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                    // Subtracting in log space divides the magnitude by 10^dummyLoadReal.
                    lM -= dummyLoadReal;
                    magnitude = Math.Pow(10, lM);

                    double posZ = 5.024468630179086;
                    sigX = 1.095397971096801;
                    // A Gaussian in lF alone, weighted by 45.66, sets how strongly the phase is
                    // shifted at each frequency.
                    double magModifier = 45.66256407508172 * Math.Exp(-1.0 * ((Math.Pow(lF - posZ, 2)) / (2 * sigX * sigX)));
                    // The logistic factor runs from 0 to 1 and is centred at posZ + 7.0515/posZ ≈
                    // 6.43. With a negative slope it approaches 1 above that log-frequency and 0
                    // below it.
                    magModifier *= 1.0 / (1.0 + Math.Exp((lF - (posZ + (7.051467819104374 / posZ))) * -2.40989349149406));

                    double magModifier3 = magModifier * 0.898826642589852;
                    double magModifier2 = magModifier * -7.815919153526088;
                    double magModifier1 = magModifier * 22.78983604328262;
                    double magModifier0 = magModifier * -22.36325263616522;

                    // The polynomial uses lM after the magnitude correction, not the raw log
                    // magnitude.
                    double value3 = magModifier3 * Math.Pow(lM, 3);
                    double value2 = magModifier2 * Math.Pow(lM, 2);
                    double value1 = magModifier1 * lM;

                    double total = value3 + value2 + value1 + magModifier0;

                    // The phase offset is the frequency weight times a cubic in lM. Ranges 6 to 3
                    // use quintics instead.
                    phase += total;

                    // Zre and Zim are rebuilt from the corrected magnitude and the corrected
                    // phase, converting degrees to radians.
                    Zre = magnitude * Math.Cos(phase * Math.PI / 180);
                    Zim = magnitude * Math.Sin(phase * Math.PI / 180);
                }
                else
                {
                    // Same steps as revision 1 with another coefficient set. Here the logistic
                    // centre is 7.6025 - 4.9133/7.6025 ≈ 6.96.
                    lM = Math.Log10(magnitude); lF = Math.Log10(method.Frequency);
                    double amp = 207.7586591108542, posX = 7.706101701698376, posY = 0.625486630802063, sigX = 0.560927570762018, sigY = 0.303226688749271;
                    double dummyLoadReal = amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                    amp = -909.391275591373; posX = 7.999559959529998; posY = 6.674774373035092; sigX = 0.618280325392386; sigY = 0.884129094620073;
                    dummyLoadReal += amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                    lM -= dummyLoadReal;
                    magnitude = Math.Pow(10, lM);

                    double posZ = 7.602503976000225;
                    sigX = 2.760555120662756;
                    double magModifier = 107.9034961249007 * Math.Exp(-1.0 * ((Math.Pow(lF - posZ, 2)) / (2 * sigX * sigX)));
                    magModifier *= 1.0 / (1.0 + Math.Exp((lF - (posZ + (-4.91332879217839 / posZ))) * -2.136280962153365));

                    double magModifier3 = magModifier * 0.789684339914634;
                    double magModifier2 = magModifier * -6.969963309898452;
                    double magModifier1 = magModifier * 20.76656141718739;
                    double magModifier0 = magModifier * -20.841105944736363;

                    double value3 = magModifier3 * Math.Pow(lM, 3);
                    double value2 = magModifier2 * Math.Pow(lM, 2);
                    double value1 = magModifier1 * lM;

                    double total = value3 + value2 + value1 + magModifier0;

                    phase += total;

                    Zre = magnitude * Math.Cos(phase * Math.PI / 180);
                    Zim = magnitude * Math.Sin(phase * Math.PI / 180);
                }
            }
            else if (method.Ranging.CurrentRange.CRbyte == 6)
            {
                // Range 6 uses the same Gaussian magnitude step but a fifth-order polynomial in lM
                // for the phase.
                lM = Math.Log10(magnitude); lF = Math.Log10(method.Frequency);
                double amp = 322.3138653674391, posX = 7.014441419242246, posY = -0.600095495881013, sigX = 0.662875410080413, sigY = 0.595344400527527;
                double dummyLoadReal = amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                amp = -157.100705091554; posX = 6.950160707119229; posY = 7.481143051477606; sigX = 0.567236048873214; sigY = 0.87389670880653;
                dummyLoadReal += amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                lM -= dummyLoadReal;
                magnitude = Math.Pow(10, lM);

                double posZ = 3.208018118643894;
                sigX = 2.805216106597509;
                double magModifier = 19.115662783799785 * Math.Exp(-1.0 * ((Math.Pow(lF - posZ, 2)) / (2 * sigX * sigX)));
                magModifier *= 1.0 / (1.0 + Math.Exp((lF - (posZ + (5.899057417550914 / posZ))) * -2.797956247619787));

                double magModifier5 = magModifier * 0.050740773381522;
                double magModifier4 = magModifier * -0.828211647877096;
                double magModifier3 = magModifier * 5.433456797127704;
                double magModifier2 = magModifier * -17.883077298837183;
                double magModifier1 = magModifier * 29.634001614985245;
                double magModifier0 = magModifier * -19.98352565755182;

                double value5 = magModifier5 * Math.Pow(lM, 5);
                double value4 = magModifier4 * Math.Pow(lM, 4);
                double value3 = magModifier3 * Math.Pow(lM, 3);
                double value2 = magModifier2 * Math.Pow(lM, 2);
                double value1 = magModifier1 * lM;


                double total = value5 + value4 + value3 + value2 + value1 + magModifier0;

                phase += total;

                Zre = magnitude * Math.Cos(phase * Math.PI / 180);
                Zim = magnitude * Math.Sin(phase * Math.PI / 180);

            }
            else if (method.Ranging.CurrentRange.CRbyte == 5)
            {
                // Range 5 follows the range 6 scheme. Its logistic centre is 5.344 - 2.825/5.344 ≈
                // 4.82.
                lM = Math.Log10(magnitude); lF = Math.Log10(method.Frequency);
                double amp = 416.0158944898961, posX = 6.297585669060556, posY = -1.026495437373364, sigX = 0.765994743589395, sigY = 0.695837119894421;
                double dummyLoadReal = amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                amp = -5; posX = 7; posY = 74.72183682767442; sigX = 0.3; sigY = 6.322900436993404;
                dummyLoadReal += amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                lM -= dummyLoadReal;
                magnitude = Math.Pow(10, lM);

                double posZ = 5.343970127440841;
                sigX = 1.676723202913712;
                double magModifier = 40.00438508077957 * Math.Exp(-1.0 * ((Math.Pow(lF - posZ, 2)) / (2 * sigX * sigX)));
                magModifier *= 1.0 / (1.0 + Math.Exp((lF - (posZ + (-2.825231603762379 / posZ))) * -1.670832052328818));

                double magModifier5 = magModifier * 0.051286071163403;
                double magModifier4 = magModifier * -0.89310352288419;
                double magModifier3 = magModifier * 6.144925552078725;
                double magModifier2 = magModifier * -20.93401869174736;
                double magModifier1 = magModifier * 35.510540946845;
                double magModifier0 = magModifier * -24.291901789245813;

                double value5 = magModifier5 * Math.Pow(lM, 5);
                double value4 = magModifier4 * Math.Pow(lM, 4);
                double value3 = magModifier3 * Math.Pow(lM, 3);
                double value2 = magModifier2 * Math.Pow(lM, 2);
                double value1 = magModifier1 * lM;


                double total = value5 + value4 + value3 + value2 + value1 + magModifier0;

                phase += total;

                Zre = magnitude * Math.Cos(phase * Math.PI / 180);
                Zim = magnitude * Math.Sin(phase * Math.PI / 180);
            }
            else if (method.Ranging.CurrentRange.CRbyte == 4)
            {
                // Range 4 follows the same fifth-order scheme with its own coefficients.
                lM = Math.Log10(magnitude); lF = Math.Log10(method.Frequency);
                double amp = 726.3593600227459, posX = 5.903714583638603, posY = 0.337443842954792, sigX = 0.620328545224746, sigY = 0.567074759655063;
                double dummyLoadReal = amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                // sigY is negative here, but it appears only squared, so its sign has no effect.
                amp = -5; posX = 7; posY = 22.0759454053064; sigX = 0.3; sigY = -3.456060519455024;
                dummyLoadReal += amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                lM -= dummyLoadReal;
                magnitude = Math.Pow(10, lM);

                double posZ = 3.858970059890054;
                sigX = 0.416202817625823;
                double magModifier = 7.28215024572521 * Math.Exp(-1.0 * ((Math.Pow(lF - posZ, 2)) / (2 * sigX * sigX)));
                // The slope is positive in this range, so the logistic factor falls toward 0 above
                // its centre instead of rising.
                magModifier *= 1.0 / (1.0 + Math.Exp((lF - (posZ + (1.472368573864706 / posZ))) * 0.42480777584362));

                double magModifier5 = magModifier * 0.084626764877567;
                double magModifier4 = magModifier * -1.754930409990237;
                double magModifier3 = magModifier * 14.54230064168108;
                double magModifier2 = magModifier * -60.247439531580156;
                double magModifier1 = magModifier * 125.0952910244356;
                double magModifier0 = magModifier * -105.0183459799348;

                double value5 = magModifier5 * Math.Pow(lM, 5);
                double value4 = magModifier4 * Math.Pow(lM, 4);
                double value3 = magModifier3 * Math.Pow(lM, 3);
                double value2 = magModifier2 * Math.Pow(lM, 2);
                double value1 = magModifier1 * lM;
                double total = value5 + value4 + value3 + value2 + value1 + magModifier0;

                phase += total;

                Zre = magnitude * Math.Cos(phase * Math.PI / 180);
                Zim = magnitude * Math.Sin(phase * Math.PI / 180);
            }
            else if (method.Ranging.CurrentRange.CRbyte == 3)
            {
                // Range 3 is the last range handled. Like range 4 it uses a positive logistic
                // slope, so its phase correction fades out at higher frequencies.
                lM = Math.Log10(magnitude); lF = Math.Log10(method.Frequency);
                double amp = 427.6259450974745, posX = 5.939640223867187, posY = 1.210147308781785, sigX = 0.655765716876702, sigY = 0.642828292874757;
                double dummyLoadReal = amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                amp = -5; posX = 7; posY = 11.921339419259368; sigX = 0.3; sigY = 1.521530794675962;
                dummyLoadReal += amp * Math.Exp(-1.0 * ((Math.Pow(lF - posX, 2)) / (2 * sigX * sigX) + ((Math.Pow(lM - posY, 2)) / (2 * sigY * sigY))));

                lM -= dummyLoadReal;
                magnitude = Math.Pow(10, lM);

                double posZ = 3.955304512284403;
                sigX = 0.555449612591794;
                double magModifier = 6.941486401570703 * Math.Exp(-1.0 * ((Math.Pow(lF - posZ, 2)) / (2 * sigX * sigX)));
                magModifier *= 1.0 / (1.0 + Math.Exp((lF - (posZ + (1.111975852914062 / posZ))) * 0.405359774114508));

                double magModifier5 = magModifier * 0.089214359245953;
                double magModifier4 = magModifier * -2.226183413812789;
                double magModifier3 = magModifier * 22.4390906522592;
                double magModifier2 = magModifier * -113.8681112170253;
                double magModifier1 = magModifier * 290.6040374400865;
                double magModifier0 = magModifier * -299.6814560306834;

                double value5 = magModifier5 * Math.Pow(lM, 5);
                double value4 = magModifier4 * Math.Pow(lM, 4);
                double value3 = magModifier3 * Math.Pow(lM, 3);
                double value2 = magModifier2 * Math.Pow(lM, 2);
                double value1 = magModifier1 * lM;
                double total = value5 + value4 + value3 + value2 + value1 + magModifier0;

                phase += total;

                Zre = magnitude * Math.Cos(phase * Math.PI / 180);
                Zim = magnitude * Math.Sin(phase * Math.PI / 180);
            }
        }
    }
}
