namespace CalnoRen.Calibration
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>Base class that represents the calibration step types of an instrument.</summary>
    /// <remarks>
    /// The <see cref="CurrentStep"/> property keeps track of the current step and can be used to iterate over all steps.
    /// To get all the steps for which a calibration should be done, call <see cref="SetNextStep"/> until it returns false.
    /// </remarks>
    public abstract class CalibrationSteps : IDictionary<int, string>
    {
        /// <summary>The available calibration steps</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Dictionary<int, string> stepFiles;

        /// <summary>Value representing no found step.</summary>
        public const int NoCalibration = -1;

        /// <summary>Initializes a new instance of the <see cref="CalibrationSteps"/> class.</summary>
        protected CalibrationSteps()
        {
            // Keys are step types and values are script file names. The enumeration order of this
            // dictionary is the step order.
            stepFiles = new Dictionary<int, string>();
        }

        /// <summary>Gets the description of the calibration step</summary>
        /// <param name="calibrationType">Type of the calibration.</param>
        /// <returns>Description string.</returns>
        public string GetDescription(int calibrationType)
        {
            // The stored value is returned as it is. A missing step throws KeyNotFoundException.
            return (string)stepFiles[calibrationType];
        }

        /// <summary>Gets the method filename for the current step</summary>
        /// <param name="calibrationStep">The calibration step.</param>
        /// <returns>Filename.</returns>
        public abstract string GetMethodFile(int calibrationStep);

        /// <summary>Gets the total amount of steps.</summary>
        public int NSteps => stepFiles.Count;

        /// <summary>Gets an enumerator for the calibration steps.</summary>
        /// <returns>An enumerator that allows foreach to be used to process the calibration steps.</returns>
        public IEnumerator<KeyValuePair<int, string>> GetEnumerator()
        {
            return (IEnumerator<KeyValuePair<int, string>>)(stepFiles.GetEnumerator());
        }

        /// <summary>
        /// This is the non-generic form, which calls the generic enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /* ICollection Implementation */

        /// <summary>Adds the calibration step.</summary>
        /// <param name="item">The calibration step to add.</param>
        public void Add(KeyValuePair<int, string> item)
        {
            // A duplicate key throws ArgumentException, so each step type can be added only once.
            stepFiles.Add(item.Key, item.Value);
        }

        /// <summary>Removes all calibration steps.</summary>
        public void Clear()
        {
            stepFiles.Clear();
        }

        /// <summary>Checks if step type is present</summary>
        /// <param name="item">The step type.</param>
        /// <returns>True if present</returns>
        public bool Contains(KeyValuePair<int, string> item)
        {
            // A match needs both the key and the value to be equal.
            return stepFiles.Contains(item);
        }

        /// <summary>Copies the calibration steps to an array.</summary>
        /// <param name="array">The destination array.</param>
        /// <param name="arrayIndex">The index in the array at which copying begins.</param>
        public void CopyTo(KeyValuePair<int, string>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<int, string>>)stepFiles).CopyTo(array, arrayIndex);
        }

        /// <summary>Removes the specified calibration step.</summary>
        /// <param name="item">The calibration step to remove.</param>
        /// <returns>True if removed.</returns>
        public bool Remove(KeyValuePair<int, string> item)
        {
            // Only the key is used. The entry is removed even if its value differs from
            // item.Value.
            return stepFiles.Remove(item.Key);
        }

        /// <summary>Gets the number of calibration steps</summary>
        public int Count => stepFiles.Count;

        /// <summary>Gets a value indicating whether this instance is read only.</summary>
        public bool IsReadOnly => false;

        //// IDictionary implementation    

        /// <summary>Adds the calibration step.</summary>
        /// <param name="key">The key of the calibration step.</param>
        /// <param name="value">The value.</param>
        public void Add(int key, string value)
        {
            // A duplicate key throws ArgumentException. Use the indexer to replace a value.
            stepFiles.Add(key, value);
        }

        /// <summary>Checks if specified step type is present</summary>
        /// <param name="key">The calibration step type.</param>
        /// <returns>True if the calibration step type is present.</returns>
        public bool ContainsKey(int key)
        {
            return stepFiles.ContainsKey(key);
        }

        /// <summary>Removes the specified key.</summary>
        /// <param name="key">The key of the calibration step.</param>
        /// <returns>True if removed.</returns>
        public bool Remove(int key)
        {
            return stepFiles.Remove(key);
        }

        /// <summary>Tries to get the calibration step</summary>
        /// <param name="key">The key of the calibration step.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if found</returns>
        public bool TryGetValue(int key, out string value)
        {
            return stepFiles.TryGetValue(key, out value);
        }

        /// <summary>Gets or sets the <see cref="System.String"/> with the specified key.</summary>
        /// <param name="key">The key of the calibration step.</param>
        public string this[int key]
        {
            get => stepFiles[key];
            // This adds the key if it is missing, or replaces its value if present. Neither case
            // changes CurrentStep.
            set => stepFiles[key] = value;
        }

        /// <summary>Gets the step types.</summary>
        public ICollection<int> Keys => stepFiles.Keys;

        /// <summary>Gets the descriptions of the calibration steps.</summary>
        public ICollection<string> Values => stepFiles.Values;

        /// <summary>Field that stores the current step</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int currentStepValue;

        /// <summary>Get or set the current calibration step type.</summary>
        public int CurrentStep
        {
            get => currentStepValue;
            set
            {
                // An existing key is taken as it is. Any other value is moved to a valid step or
                // to NoCalibration. On an empty collection, any value that is neither a key nor
                // NoCalibration reaches Last(), which throws InvalidOperationException.
                if (stepFiles.ContainsKey(value))
                    currentStepValue = value;
                else
                {
                    int i = value;
                    // NoCalibration is the one value kept that is not a key. This lets Reset, or
                    // setting -1, place the position before the first step.
                    if (i == CalibrationSteps.NoCalibration)
                        currentStepValue = i;
                    else if (i < stepFiles.Last().Key)
                    {
                        // Only values that are not keys get here. The walk moves upward to the
                        // next key that exists. For example, with FilterAc0 (6) skipped in
                        // diagnostics mode, 6 becomes FilterAc1 (7). From NoCalibration, 0 becomes
                        // the first PS3 key, 2. This relies on keys being added in ascending
                        // order, which both constructors do, so that Last() gives the highest key.
                        while (!stepFiles.ContainsKey(i) && i < stepFiles.Last().Key)
                            i++;
                        currentStepValue = i;
                    }
                    else
                        currentStepValue = stepFiles.Last().Key;
                }
            }
        }

        /// <summary>Sets the next step, stays at the last step when the end is reached.</summary>
        /// <returns>False when the current step did not change, otherwise true</returns>
        public bool SetNextStep()
        {
            // The old value is kept so that a clamp at the end can be detected as no change.
            int iCurrentStep = currentStepValue;
            // The increment goes through the setter, so missing keys are skipped and the end is
            // clamped. The step only fails to change when it is already on the last key. That is
            // why the result of this method can end a loop.
            CurrentStep++;
            return CurrentStep != iCurrentStep;
        }

        /// <summary>Resets to NoCalibration</summary>
        public void Reset()
        {
            // This writes the field directly and does not go through the CurrentStep setter.
            currentStepValue = CalibrationSteps.NoCalibration;
        }

        /// <summary>Gets the description of the current step</summary>
        public string CurrentStepToString()
        {
            // This throws KeyNotFoundException while CurrentStep is NoCalibration, for example
            // after Reset.
            return this[CurrentStep];
        }

        /// <summary>Gets the method filename for the current step</summary>
        public string GetMethodFileCurrentStep()
        {
            // The result of GetMethodFile already holds the folder prefix.
            return GetMethodFile(CurrentStep);
        }
    }

    /// <summary>Class that represent the calibration step types of the PS3.</summary>

    /// <remarks>The <see cref="CalibrationSteps.CurrentStep"/> property keeps track of the current step and can be used to iterate over the steps</remarks>
    public class CalibrationStepsPS3 : CalibrationSteps
    {
        /// <summary>Phase Delay 12 bit</summary>
        public const int PhaseDelay12 = 0;

        /// <summary>Phase delay 16 bit</summary>
        public const int PhaseDelay16 = 1;

        /// <summary>PGA offset DC step 1</summary>
        public const int PGAoffsetDCstep1 = 2;

        /// <summary>PGA offset DC step 2</summary>
        public const int PGAoffsetDCstep2 = 3;

        /// <summary>PGA offset AC step 1</summary>
        public const int PGAoffsetACstep1 = 4;

        /// <summary>PGA offset AC step 2</summary>
        public const int PGAoffsetACstep2 = 5;

        /// <summary>Filter AC range 0</summary>
        public const int FilterAc0 = 6;
        /// <summary>
        /// The step values rise by one from 0. Steps left out of the dictionary leave gaps that
        /// CurrentStep steps over.
        /// </summary>
        public const int FilterAc1 = 7;
        public const int FilterAc2 = 8;
        public const int HSTAB = 9;
        public const int ACCoupled = 10;
        public const int PGA1 = 11;
        public const int PGA2 = 12;
        public const int PGA3 = 13;
        public const int CFfilter2 = 14;
        public const int CFfilter3 = 15;
        public const int CFfilter4 = 16;
        public const int CFfilter5 = 17;

        /// <summary>Initializes a new instance of the <see cref="CalibrationStepsPS3"/> class.</summary>
        /// <param name="diagnosticsMode">if set to <c>true</c> diagnostics mode is used</param>
        public CalibrationStepsPS3(bool diagnosticsMode)
        {
            Add(PGAoffsetDCstep1, "PGA_offset_DC_Idac_calibration_step_1_000.mscrpt");
            Add(PGAoffsetDCstep2, "PGA_offset_DC_Idac_calibration_step_2_000.mscrpt");
            Add(PGAoffsetACstep1, "PGA_offset_AC_calibration_step2_000.mscrpt");
            Add(PGAoffsetACstep2, "PGA_offset_AC_calibration_step3_000.mscrpt");
            // Diagnostics mode leaves out FilterAc0 and later HSTAB. The CurrentStep setter then
            // steps over their gaps. PhaseDelay12 and PhaseDelay16 are never added, so stepping
            // never reaches them.
            if (!diagnosticsMode)
                Add(FilterAc0, "CF_Filter_RAM01_LowPass1_000.mscrpt");

            Add(FilterAc1, "CF_Filter_RAM02_LowPass2_000.mscrpt");
            Add(FilterAc2, "CF_Filter_RAM03_HighPass_000.mscrpt");
            if (!diagnosticsMode)
                Add(HSTAB, "CF_Filter_RAM04_PreAmplifier_000.mscrpt");

            Add(ACCoupled, "CF_Filter_RAM05_PGA3_Rgain_000.mscrpt");
            Add(PGA1, "CF_Filter_RAM06_PGA_Rgain_000.mscrpt");
            Add(PGA2, "CF_Filter_RAM07_PGA2_Rgain_000.mscrpt");
            Add(PGA3, "CF_Filter_RAM08_PGA3_Rgain_000.mscrpt");
            Add(CFfilter2, "CF_Filter_RAM09_HighPass_000.mscrpt");
            Add(CFfilter3, "DAC_Range_CF_Filter_CF_Filter_2mV_000.mscrpt");
            Add(CFfilter4, "CF_Filter_RAM11_HighPass2_000.mscrpt");
            Add(CFfilter5, "CF_Filter_RAM12_LowPass1_000.mscrpt");
            // This starts on the first step. A SetNextStep loop begun from here therefore starts
            // at the second step. Call Reset first to visit every step.
            CurrentStep = PGAoffsetDCstep1;
        }

        /// <summary>Returns the filename of the current step</summary>
        /// <param name="calibrationStep"></param>
        /// <returns>Returns the filename to use for the current step</returns>
        override public string GetMethodFile(int calibrationStep)
        {
            string sFilename = string.Empty;

            // The file name comes from this switch, not from the dictionary value added in the
            // constructor. The two strings need not match.
            switch (calibrationStep)
            {
                case PhaseDelay12:
                    sFilename = "Phase_Delay_12-bits_300521548.mscrpt";
                    break;
                case PhaseDelay16:
                    sFilename = "Phase_Delay_16-bits_300521578.mscrpt";
                    break;
                case PGAoffsetDCstep1:
                    sFilename = "PGA_offset_DC_Idac_calibration_step_1_000.mscrpt";
                    break;
                case PGAoffsetDCstep2:
                    sFilename = "PGA_offset_DC_Idac_calibration_step_2_000.mscrpt";
                    break;
                case PGAoffsetACstep1:
                    sFilename = "PGA_offset_AC_calibration_step1_000.mscrpt";
                    break;
                case PGAoffsetACstep2:
                    sFilename = "PGA_offset_AC_calibration_step2_000.mscrpt";
                    break;
                case FilterAc0:
                    sFilename = "CF_Filter_RAM01_LowPass1_000.mscrpt";
                    break;
                case FilterAc1:
                    sFilename = "CF_Filter_RAM02_LowPass2_000.mscrpt";
                    break;
                case FilterAc2:
                    sFilename = "CF_Filter_RAM03_HighPass_000.mscrpt";
                    break;
                case HSTAB:
                    sFilename = "CF_Filter_RAM04_HiSpeed_EMStat3_000.mscrpt";
                    break;
                case ACCoupled:
                    sFilename = "CF_Filter_RAM05_PGA3_Rgain_200R8_000.mscrpt";
                    break;
                case PGA1:
                    sFilename = "CF_Filter_RAM06_PGA1_Rgain_12K_000.mscrpt";
                    break;
                case PGA2:
                    sFilename = "CF_Filter_RAM07_PGA2_Rgain_162K_000.mscrpt";
                    break;
                case PGA3:
                    sFilename = "CF_Filter_RAM08_PGA3_Rgain_640K_000.mscrpt";
                    break;
                case CFfilter2:
                    sFilename = "CF_Filter_RAM09_HighPass_CF_filter2_000.mscrpt";
                    break;
                case CFfilter3:
                    sFilename = "CF_Filter_RAM10_LowPass3_CF_filter3_000.mscrpt";
                    break;
                case CFfilter4:
                    sFilename = "CF_Filter_RAM11_HighPass2_CF_filter4_000.mscrpt";
                    break;
                case CFfilter5:
                    sFilename = "CF_Filter_RAM12_LowPass1_CF_filter5_000.mscrpt";
                    break;
            }

            // A step with no case leaves the name empty. The result is then just the prefix.
            return "Resources\\" + sFilename;
        }
    }

    /// <summary>Class that represent the calibration step types of the PS4.</summary>
    /// <remarks>The <see cref="CalibrationSteps.CurrentStep"/> property keeps track of the current step and can be used to iterate over the steps</remarks>
    public class CalibrationStepsPS4 : CalibrationSteps
    {
        public const int CR7 = 0;
        public const int CR6 = 1;
        public const int CR5 = 2;
        public const int CR4 = 3;
        public const int CABLE = 100;

        /// <summary>Initializes a new instance of the <see cref="CalibrationStepsPS4"/> class.</summary>
        public CalibrationStepsPS4() : base()
        {
            // This constructor adds only CABLE. From NoCalibration, one SetNextStep walks from 0
            // up to 100, and the next call returns false.
            Add(CABLE, "ADC150_cable_calibration_000.mscrpt");
        }

        /// <summary>Returns the filename of the current step</summary>
        /// <param name="calibrationStep"></param>
        /// <returns>Returns the filename to use for the current step</returns>
        public override string GetMethodFile(int calibrationStep)
        {
            string sRetVal = string.Empty;

            switch (calibrationStep)
            {
                case CABLE:
                    sRetVal = "ADC150_cable_calibration_000.mscrpt";
                    break;
            }

            // Only CABLE has a case. Any other step gives just the prefix.
            return "Resources\\" + sRetVal;
        }
    }
}
