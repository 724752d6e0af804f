/*
 * Fits polynomial corrections to one measured EIS sweep and writes them into device compensation
 * registers. ProcessEISData takes the first curve and reads its frequency, modulus and phase
 * arrays into the public fields. It then chooses the potential-range or current-range path. Each
 * path validates the data, normalizes the modulus, fits polynomials, maps the range to a register
 * and calls WriteEISCompReg. WriteEISCompReg serializes both coefficient sets into big-endian
 * bytes and writes them between unlock, store and lock steps. Those steps use the ClientConnection
 * property, so it must be set before any compensation is written.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CalnoRen.Calibration
{
    public class EISCalibrationNexus : EISCalibration
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClientConnectionNexus _clientConnection;

        /// <summary>
        /// Filled from the first curve on each ProcessEISData call; each call replaces the previous
        /// arrays.
        /// </summary>
        public double[] _frequency_arr;
        public double[] _modulus_arr;
        public double[] _phase_arr;
        /// <summary>
        /// Only set through SetEISData; ProcessEISData works on the list passed to it instead.
        /// </summary>
        public List<EISData> _eisdata;

        public enum CompModes
        {
            Comp_None,
            Comp_Tau_lp,
            Comp_Tau_Tau,
            Comp_Polynomial,
            Comp_EquCircuit
        }

        /// <summary>
        /// Holds a mode with six coefficients that start at zero; the mode defaults to Comp_None.
        /// </summary>
        public class NexusEISComp
        {
            public CompModes mode = CompModes.Comp_None;
            public double[] Coefs = new double[6];
        }

        public NexusEISComp ModulusComp;

        /// <summary>
        /// Keyed by the current-range byte; a range missing from this table makes the lookup in
        /// CompensateEIS_CR_Polynomial throw KeyNotFoundException.
        /// </summary>
        public Dictionary<sbyte, ClientConnectionNexus.NexusReg> CrToReg = new Dictionary<sbyte, ClientConnectionNexus.NexusReg>{
                { CurrentRange.GetCRByte(CurrentRanges.cr1A),            ClientConnectionNexus.NexusReg.REG_FREQ_COMP_CF_RES_100m_SHUNT },
                { CurrentRange.GetCRByte(CurrentRanges.cr100mA_shunt),   ClientConnectionNexus.NexusReg.REG_FREQ_COMP_CF_RES_1_SHUNT },
                { CurrentRange.GetCRByte(CurrentRanges.cr10mA_shunt),    ClientConnectionNexus.NexusReg.REG_FREQ_COMP_CF_RES_10_SHUNT },
                { CurrentRange.GetCRByte(CurrentRanges.cr1mA_shunt),     ClientConnectionNexus.NexusReg.REG_FREQ_COMP_CF_RES_100_SHUNT },
                { CurrentRange.GetCRByte(CurrentRanges.cr100uA),         ClientConnectionNexus.NexusReg.REG_FREQ_COMP_CF_RES_20k }
            };

        /// <summary>
        /// Only pr100mV has an entry, so any other range except pr1V reaching
        /// CompensateEIS_PR_Polynomial throws KeyNotFoundException at the lookup.
        /// </summary>
        public Dictionary<PotentialRanges, ClientConnectionNexus.NexusReg> PrToReg = new Dictionary<PotentialRanges, ClientConnectionNexus.NexusReg>{
                { PotentialRanges.pr100mV,              ClientConnectionNexus.NexusReg.REG_FREQ_COMP_ACQ_E_GAIN_10 }
            };

        public EISCalibrationNexus(EISSettings eisSettings)
            : base(eisSettings)
        {
        }

        public ClientConnectionNexus ClientConnection { 
            get 
            {
                return this._clientConnection;
            }
            set 
            {
                _clientConnection = value;
            }
        }

        #region implementation of EISCalibration

        public override void ReadValuesFromEEPROM(ClientConnection clientConnection)
        {
        }
        public override void WriteAllValuesToEEPROM(ClientConnection clientConnection)
        {
        }

        public override bool ValidateAllValues(ClientConnection clientConnection)
        {
            return true;
        }

        public override string GetValuesAsString()
        {
            string report = String.Empty;
            return report;
        }

        /// <summary>
        /// Returns a fresh instance with the same Settings; capabilities is not read and the new
        /// object has no client connection set.
        /// </summary>
        public override EISCalibration GetDefaultValues(DeviceCapabilities capabilities)
        {
            var defValues = new EISCalibrationNexus(Settings);
            return defValues;
        }
        #endregion

        /// <summary>
        /// Sends the 56-byte buffer through the parameter but runs unlock, store and lock through
        /// the ClientConnection property. The store runs before the lock, so it is issued while the
        /// registers are still unlocked.
        /// </summary>
        public void WriteEISCompReg(ClientConnectionNexus clientConnection, ClientConnectionNexus.NexusReg reg, CompModes modulus_mode, double[] modulus_coefs, CompModes phase_mode, double[] phase_coefs)
        {
            byte[] buf = eis_comp_reg_to_bytes(modulus_mode, modulus_coefs);
            // Phase is serialized with invert set, so all phase coefficients after the constant
            // term change sign; the modulus coefficients are written as fitted.
            buf = buf.Concat(eis_comp_reg_to_bytes(phase_mode, phase_coefs, true)).ToArray();
            UnlockRegisters();
            clientConnection.SetReg((byte)reg, buf);
            StoreRegisters();
            LockRegisters();
        }

        /// <summary>
        /// Unlock and lock both write register 0x02 and differ only in the value written.
        /// </summary>
        private void UnlockRegisters()
        {
            ClientConnection.SetReg(0x02, 0x0A11_BABA);
        }

        private void LockRegisters()
        {
            ClientConnection.SetReg(0x02, 0x1234_5678);
        }

        private void StoreRegisters()
        {
            ClientConnection.SetReg(0x84, 0x1234_ABCD, 10000);
        }

        /// <summary>
        /// Comp_None yields 56 '0' characters, Comp_Polynomial concatenates one string per
        /// coefficient, and any other mode yields an empty string.
        /// </summary>
        public string eis_comp_reg_to_string(CompModes mode, float[] coefs)
        {
            var result = String.Empty;
            switch (mode)
            {
                case CompModes.Comp_None:
                    result = result.PadRight(8 * 7, '0');
                    break;
                case CompModes.Comp_Polynomial:
                    foreach (var c in coefs)
                    {
                        result += float_to_reg_string(c);
                        result.PadRight(8 * 7, '0');
                    }
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Layout is a 4-byte mode followed by 4-byte floats, all big-endian, zero-padded to 28
        /// bytes. Example: mode Comp_Polynomial gives {0,0,0,3}; four coefficients add 16 bytes for
        /// 20, and 8 zero bytes make 28. Input longer than 28 bytes is not truncated.
        /// </summary>
        public byte[] eis_comp_reg_to_bytes(CompModes mode, double[] coefs, bool invert = false)
        {
            //mode
            var result = int_to_bytes((int)mode);

            //coefficients
            float fc;
            byte[] temp = new byte[4];
            bool firstcoef = true;
            foreach (var c in coefs)
            {
                // Coefficients are narrowed to single precision before serialization.
                fc = (float)c;
                if (!firstcoef && invert) fc *= -1.0f;
                firstcoef = false;

                temp = float_to_bytes(fc);

                result = result.Concat(temp).ToArray();
            }

            var length = result.Length;
            if (length < 28)
                result = result.Concat(new byte[28 - length]).ToArray();

            return result;
        }

        /// <summary>
        /// The BitConverter output is reversed on little-endian hosts, so these helpers always
        /// return big-endian bytes. Example: int 3 becomes {0,0,0,3}.
        /// </summary>
        public byte[] long_to_bytes(long val)
        {
            var result = BitConverter.GetBytes(val);

            if (BitConverter.IsLittleEndian)
                 Array.Reverse(result);
            
            return result;
        }
        public byte[] int_to_bytes(int val)
        {
            var result = BitConverter.GetBytes(val);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);

            return result;
        }
        public byte[] float_to_bytes(float val)
        {
            var result = BitConverter.GetBytes(val);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);

            return result;
        }

        /// <summary>
        /// Concatenates the decimal value of each big-endian byte without separators. Example: 1.0f
        /// has bytes 63,128,0,0, which gives "6312800".
        /// </summary>
        public string float_to_reg_string(float value)
        {
            var result = new String('0',8);

            var bytes = float_to_bytes(value);

            result = $"{bytes[0]}{bytes[1]}{bytes[2]}{bytes[3]}";

            return result;
        }

        /// <summary>
        /// Always returns false, with result 0 and an empty message.
        /// </summary>
        public override bool ParseResult(EISData eisData, int calibrationStep, out double result, out string message)
        {
            message = string.Empty;
            result = 0;

            if (eisData.NPoints < 1)
            {
                return false;
            }
            return false;
        }

        public void SetEISData(List<EISData> eisdata)
        {
            _eisdata = eisdata;
        }

        /// <summary>
        /// An empty list makes First() throw InvalidOperationException. Ranges are taken from point
        /// 0 of the first curve only. Both fits default to order 3, which gives four coefficients
        /// each. A failed compensation is turned into an exception, so a normal return always
        /// carries true.
        /// </summary>
        public bool ProcessEISData(List<EISData> eisdata)
        {
            var firstcurve = eisdata.First();
            bool rv;
            int pubp = 3;
            int pubs = 3;
            var cr = firstcurve.GetCurrentRange(0);
            var pr = firstcurve.GetPotentialRange(0);

            _frequency_arr = firstcurve.GetEISValuesOfType(DataArrayType.Frequency);
            _modulus_arr = firstcurve.GetEISValuesOfType(DataArrayType.Z);
            _phase_arr = firstcurve.GetEISValuesOfType(DataArrayType.Phase);

            if (pr.PR != PotentialRanges.pr1V)
            {
                rv = CompensateEIS_PR_Polynomial(pr, _frequency_arr, _modulus_arr, _phase_arr, pubp, pubs);
                if (!rv) throw new Exception(StringTable.Get(-932515484));
            }
            else //on the highest PR the CR correction is used. This is applied for the 10V amplifier but is thus also true for the 1V amplifier gain calibration. 
            {
                // On the 1 A range the modulus fit is raised to order 4, which gives five
                // coefficients and 24 serialized bytes before padding.
                if (cr.CRbyte == CurrentRange.GetCRByte(CurrentRanges.cr1A))
                    pubp = 4;
                rv = CompensateEIS_CR_Polynomial(cr, _frequency_arr, _modulus_arr, _phase_arr, pubp, pubs);
                if (!rv) throw new Exception(StringTable.Get(-932515583));
            }
            return rv;
        }

        /// <summary>
        /// Rejects data with fewer than 50 points, mismatched array lengths, any phase beyond ±15,
        /// or a modulus outside 50 to 120. The min_frequency variable first holds the point count
        /// and later the minimum modulus divided by 100. Example: a flat modulus of 100 gives 1.0,
        /// which passes.
        /// </summary>
        public bool CompensateEIS_PR_Polynomial(PotentialRange PR, double[] frequency, double[] modulus, double[] phase, int modulus_order, int phase_order)
        {
            double min_frequency = (double)frequency.Length;
            if (min_frequency < 50d)
                return false;
            if (modulus.Length != min_frequency || phase.Length != min_frequency)
                return false;
            if (MathNet.Numerics.Statistics.Statistics.MinimumAbsolute(phase) > 15.0 ||
                MathNet.Numerics.Statistics.Statistics.MaximumAbsolute(phase) > 15.0)
                return false;
            min_frequency = MathNet.Numerics.Statistics.Statistics.Minimum(modulus) / 100d;
            if (min_frequency < 0.5 || MathNet.Numerics.Statistics.Statistics.Maximum(modulus) / 100d > 1.2)
                return false;

            // Normalize the magnitudes relative to the mean of the last ten magnitudes
            double[] normModulus = NormalizeModulus(frequency, modulus);
            double[] modulus_coef = FitPolynomial(frequency, normModulus, modulus_order);
            double[] phase_coef = FitPolynomial(frequency, phase, phase_order);
            var pr = PrToReg[PR.PR];

            WriteEISCompReg(ClientConnection, pr, CompModes.Comp_Polynomial, modulus_coef, CompModes.Comp_Polynomial, phase_coef);

            return true;
        }

        /// <summary>
        /// Performs the same checks and fit as the potential-range version; only the register
        /// lookup differs, keyed by the current-range byte.
        /// </summary>
        public bool CompensateEIS_CR_Polynomial(CurrentRange CR, double[] frequency, double[] modulus, double[] phase, int modulus_order, int phase_order)
        {
            double min_frequency = (double)frequency.Length;
            if (min_frequency < 50d)
                return false;
            if (modulus.Length != min_frequency || phase.Length != min_frequency)
                return false;
            if (MathNet.Numerics.Statistics.Statistics.MinimumAbsolute(phase) > 15.0 ||
                MathNet.Numerics.Statistics.Statistics.MaximumAbsolute(phase) > 15.0)
                return false;
            min_frequency = MathNet.Numerics.Statistics.Statistics.Minimum(modulus) / 100d;
            if (min_frequency < 0.5 || MathNet.Numerics.Statistics.Statistics.Maximum(modulus) / 100d > 1.2)
                return false;

            // Normalize the magnitudes relative to the mean of the last ten magnitudes
            double[] normModulus = NormalizeModulus(frequency, modulus);
            double[] modulus_coef = FitPolynomial(frequency, normModulus, modulus_order);
            double[] phase_coef = FitPolynomial(frequency, phase, phase_order);
            var cr = CrToReg[CR.CRbyte];

            WriteEISCompReg(ClientConnection, cr, CompModes.Comp_Polynomial, modulus_coef, CompModes.Comp_Polynomial, phase_coef);

            return true;
        }

        /// <summary>
        /// Disable and enable both write register 0x0C; enabling writes zero.
        /// </summary>
        public void DisableEISCompensation(ClientConnectionNexus clientConnection)
        {
            clientConnection.SetReg(0x0C, 0xFF80_0000);
        }
        public void EnableEISCompensation(ClientConnectionNexus clientConnection)
        {
            clientConnection.SetReg(0x0C, 0u);
        }

        /// <summary>
        /// MathNet returns order+1 coefficients in ascending power order, constant term first,
        /// solved by QR decomposition.
        /// </summary>
        private double[] FitPolynomial(double[] x, double[] y, int order)
        {
            double[] coefficients = MathNet.Numerics.Polynomial.Fit(x, y, order, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR).Coefficients;

            return coefficients;
        }

        /// <summary>
        /// Throws for fewer than 50 points. Every point is divided by the mean of the last ten
        /// moduli. Example: with the last ten all 100, a value of 98 becomes 0.98.
        /// </summary>
        private double[] NormalizeModulus(double[] frequency, double[] modulus)
        {
            int i, j;
            double magMean;

            double[] result = new double[modulus.Length];

            j = modulus.Length;

            if (j < 50)
                throw new Exception("SSG_sys_EIS_eis_normalize_mag(): arrays too small.");
            double[] tmpArray = new double[10];
            // For i = 0 to 9 this reads indices j-10 through j-1, which are the last ten samples.
            for (i = 0; i < 10; i++)
                tmpArray[i] = modulus[j - (10 - i)];
            magMean = MathNet.Numerics.Statistics.Statistics.Mean(tmpArray);

            for (i = 0; i < j; i++)
                result[i] = modulus[i] / magMean;

            return result;
        }

        public override void CorrectMeasuredValue(ImpedimetricIterationMethodBase method, int hwRevision, ref double Zre, ref double Zim, double URe, double UIm, double IRe, double IIm, ref double phase, ref double Z)
        {
            //overridden to turn off EIS correction
        }
    }
}
