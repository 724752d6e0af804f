/*
 * Maps six calibration steps, indexed 0 to 5, to an operator prompt and to a method file name. The
 * constructor registers the prompts through the base class's Add, and GetMethodFile builds the
 * file name for the same step indexes.
 */
namespace CalnoRen.Calibration
{
	public class CalibrationStepsNexus : CalibrationSteps
    {
        public CalibrationStepsNexus()
        {
            Add(0, "Step 1 | Connected at 'POTE' (Scroll down if necessary)");
            Add(1, "Step 2 | Connected at 'POTE' (Scroll down if necessary)");
            Add(2, "Step 3 | Connected at 'POTE' (Scroll down if necessary)");
            Add(3, "Step 4 | Connected at 'A' (Scroll down if necessary)");
            Add(4, "Step 5 | Connected at 'A' (Scroll down if necessary)");
            Add(5, "Step 6 | Connected dummy cell  (Scroll down if necessary)");
        }

        public override string GetMethodFile(int calibrationStep)
        {
            string calibratorStep = string.Empty;
            // An index outside 0 to 5 leaves the name empty, giving "CalnoRen.Firmware..mscr".
            switch (calibrationStep)
            {
                // Steps 0 to 4 map to AC1 to AC5, so step 2 gives Impedance_NexusAC3.
                case 0: calibratorStep = "Impedance_NexusAC1"; break;
                case 1: calibratorStep = "Impedance_NexusAC2"; break;
                case 2: calibratorStep = "Impedance_NexusAC3"; break;
                case 3: calibratorStep = "Impedance_NexusAC4"; break;
                case 4: calibratorStep = "Impedance_NexusAC5"; break;
                // The last step, the dummy cell, maps to AC0 rather than AC6, so step 5 yields
                // "CalnoRen.Firmware.Impedance_NexusAC0.mscr".
                case 5: calibratorStep = "Impedance_NexusAC0"; break;
            }

            return "CalnoRen.Firmware." + calibratorStep + ".mscr";
        }
    }
}
