/*
 * Writes the pulsed amperometric detection loop command of a MethodScript from a
 * PulsedAmpDetection method: potential, pulse potential, pulse time, interval, total time and a
 * mode number, after the variable names.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;


namespace CalnoRen
{
    public class MethodScriptPAD : MethodScriptPotentialTimeMethod
    {
        public MethodScriptPAD(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        private PulsedAmpDetection GetPulsedAmpMethod()
        {
            return (Method as PulsedAmpDetection);
        }

        protected override void SetMethodLoop()
        {
            // The run time is lengthened by one interval, e.g. 60 s with a 0.5 s interval gives
            // 60.5 s, and the mode enum is passed as its integer value.
            string[] array = new string[8]
            {
                Parameters.PotentialVariable,
                Parameters.CurrentVariable,
                ConvertValue(GetPulsedAmpMethod().Potential),
                ConvertValue(GetPulsedAmpMethod().PulsePotentialAD),
                ConvertValue(GetPulsedAmpMethod().PulseTime),
                ConvertValue(GetPulsedAmpMethod().IntervalTime),
                ConvertValue(GetPulsedAmpMethod().RunTime + GetPulsedAmpMethod().IntervalTime),
                ConvertValue((int)GetPulsedAmpMethod().tMode)
            };
            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.PulsedAmperometricDetection, array, true);
        }
    }
}
