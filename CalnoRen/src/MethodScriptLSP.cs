/*
 * Generates the MethodScript loop for linear sweep potentiometry, sweeping current and recording
 * potential. SetMethodLoop hands the base class the potential and current variable names, then
 * begin, end, step and scan rate values converted against the applied current range; SetLimits
 * aborts on the potential variable.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;

namespace CalnoRen
{
    /// <summary>
    /// Command generation for LSP 
    /// </summary>
    public class MethodScriptLSP : MethodScriptCurrentScanMethod
    {
        public MethodScriptLSP(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// The as-cast yields null unless Method is a LinearSweepPotentiometry, so the property
        /// reads in SetMethodLoop would then throw.
        /// </summary>
        private LinearSweepPotentiometry LspMethod() => Method as LinearSweepPotentiometry;

        protected override void SetMethodLoop()
        {
            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.LinearSweepPotentiometry, new string[] {
                Parameters.PotentialVariable,
                Parameters.CurrentVariable,
                ConvertValue( LspMethod().BeginCurrent, LspMethod().AppliedCurrentRange),
                ConvertValue(LspMethod().EndCurrent, LspMethod().AppliedCurrentRange),
                ConvertValue(LspMethod().StepCurrent, LspMethod().AppliedCurrentRange),
                ConvertValue(LspMethod().ScanrateG, LspMethod().AppliedCurrentRange)
            });
        }

        protected override void SetLimits(bool inMeasurement)
        {
            _limitFactor = 1e0f;
            SetLimits(Parameters.PotentialVariable, MethodScript.LimitAction.Abort);
        }
    }
}
