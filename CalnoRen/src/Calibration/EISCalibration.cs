using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Threading.Tasks;

namespace CalnoRen.Calibration
{
    /// <summary>
    /// Abstract class EIS calibration
    /// </summary>
    public abstract class EISCalibration
    {
        internal readonly EISSettings Settings;

        /// <summary>
        /// Constructor. Instantiates the configuration settings for this EIS calibration object
        /// </summary>
        /// <param name="eisSettings">The config settings to instantiate this EIS calibration object with</param>
        public EISCalibration(EISSettings eisSettings)
        {
            Settings = eisSettings;
        }

        /// <summary>
        /// Read the EIS calibration data from the instrument's eeprom
		/// </summary>
		/// <param name="clientConnection">The client's instrument connection</param>
		/// <exception cref="CalnoRen.Comm.CommException">Thrown when a communication with the client fails or returns unexpected data.</exception>
		public abstract void ReadValuesFromEEPROM(ClientConnection clientConnection);
        /// <summary>
        /// Write the EIS settings data into the instrument's eeprom
        /// </summary>
        /// <param name="clientConnection">The client's instrument connection</param>
        /// <exception cref="CalnoRen.Comm.CommException">Thrown when a communication with the client fails or returns unexpected data.</exception>
        public abstract void WriteAllValuesToEEPROM(ClientConnection clientConnection);
        /// <summary>
        /// Returns the values as a formatted string
        /// </summary>
        public abstract string GetValuesAsString();

        /// <summary>
        /// Returns the default calibration values for the given device capabilities
        /// </summary>
        public abstract EISCalibration GetDefaultValues(DeviceCapabilities capabilities);

        /// <summary>
        /// Validates the values that are in the calibration
        /// </summary>
        public abstract bool ValidateAllValues(ClientConnection clientConnection);

        /// <summary>
        /// Parses the server result for a given calibration step
        /// </summary>
        public abstract bool ParseResult(EISData eisData, int calibrationStep, out double result, out string message);

        /// <summary>
        /// Correct a measured value with the calibration
        /// </summary>
        public abstract void CorrectMeasuredValue(Techniques.ImpedimetricIterationMethodBase method, int hwRevision, ref double Zre, ref double Zim, double URe, double UIm, double IRe, double IIm, ref double phase, ref double Z);

        /// <summary>
		/// Read the EIS calibration data from the instrument's eeprom
		/// </summary>
		/// <param name="clientConnection">The client's instrument connection</param>
		/// <exception cref="CalnoRen.Comm.CommException">Thrown when a communication with the client fails or returns unexpected data.</exception>
		public virtual async Task ReadValuesFromEEPROMAsync(ClientConnection clientConnection)
        {
            // Reads Settings.Length bytes from Settings.StartAddr and parses them into the
            // structure that wraps Settings.EEPROMData.
            new EISCalibrationEEPROMStructure(Settings.EEPROMData).ReadValues(clientConnection.ReadSystemEEPROM(Settings.StartAddr, Settings.Length));
        }

        /// <summary>
        /// Write all impedimetric system parameters to the EEPROM
        /// </summary>
        /// <param name="clientConnection">The client's instrument connection</param>
        /// <exception cref="CalnoRen.Comm.CommException">Thrown when a communication with the client fails or returns unexpected data.</exception>
        public virtual async Task WriteAllValuesToEEPROMAsync(ClientConnection clientConnection)
        {
            // The bytes written come from Settings.EEPROMData as it is now, so any changed values
            // must be stored there before this call.
            EISCalibrationEEPROMStructure data = new EISCalibrationEEPROMStructure(Settings.EEPROMData);
            clientConnection.WriteSystemEEPROM(Settings.StartAddr, data.GetBytes());
            // Reads back only when more than 100 bytes are configured; smaller blocks are written
            // without refreshing the values.
            if (Settings.Length > 100)
            {
                ReadValuesFromEEPROM(clientConnection);
            }
        }

        /// <summary>
        /// Fits the phase index at frequency zero as a simple RC low pass network
        /// </summary>
        internal bool TryCalcLowPassFreq0(EISData eisData, out double indexFreq0)
        {
            // Averages one corner-frequency estimate per point whose phase lies strictly within
            // the configured window; points outside it are ignored.
            int count = 0;
            // Stays NaN when no point qualifies, so a failed fit can be told apart from a zero
            // result.
            indexFreq0 = double.NaN;
            double indexFreq0Temp = 0;

            for (int i = 0; i < eisData.NPoints; i++)
            {
                // MinPhase already holds the negated phase, so a low pass response, whose phase
                // is negative, falls inside a positive window; e.g. -30 is stored as 30.
                double phase = eisData.GetDataValue(EISData.EISValueType.MinPhase, i);
                double freq = eisData.GetDataValue(EISData.EISValueType.Freq, i);

                if ((phase > Settings.CalibFreq0MinPhaseshift) && (phase < Settings.CalibFreq0MaxPhaseshift))
                {
                    indexFreq0Temp += Calculations.MathFunctions.RCLowPassFreq0(freq, phase);
                    count++;
                }
            }

            // Returning early also avoids dividing by zero.
            if (count == 0) return false;

            // Plain mean of the per-point estimates, e.g. estimates of 1000 and 1200 give 1100.
            indexFreq0 = indexFreq0Temp / count;

            return true;
        }

        /// <summary>
        /// Fits the phase index at frequency zero as a simple RC high pass network
        /// </summary>
        internal bool TryCalcHighPassFreq0(EISData eisData, out double indexFreq0)
        {
            int count = 0;
            // Unlike the low pass fit, this leaves 0 rather than NaN when no point qualifies, so
            // callers must check the return value.
            indexFreq0 = 0;
            double indexFreq0Temp = 0;

            for (int i = 0; i < eisData.NPoints; i++)
            {
                // The absolute value accepts a phase of either sign, so -40 and 40 both fall in
                // the same window.
                double phase = Math.Abs(eisData.GetDataValue(EISData.EISValueType.MinPhase, i));
                double freq = eisData.GetDataValue(EISData.EISValueType.Freq, i);

                if ((phase > Settings.CalibFreq0MinPhaseshift) && (phase < Settings.CalibFreq0MaxPhaseshift))
                {
                    indexFreq0Temp += Calculations.MathFunctions.RCHighPassFreq0(freq, phase);
                    count++;
                }
            }

            // With no qualifying point the method returns false and also avoids dividing by zero.
            if (count == 0) return false;

            indexFreq0 = indexFreq0Temp / count;

            return true;
        }
    }
}
