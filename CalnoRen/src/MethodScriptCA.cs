/*
 * Generates the MethodScript lines for chronoamperometry on top of the potential/time base class
 * by overriding its script-building hooks. Most hooks take one of two paths depending on whether
 * the multiplexer runs alternatingly. In that mode the variable list shrinks to potential and
 * index, the charge variable name is reused as the mux channel array, and the loop and data
 * packets use alternating-mux variants. Otherwise charge and previous-current variables are added
 * when a charge limit is enabled, and they are initialised and updated around the base
 * calculations. The loop in SetMethodLoop reads the shared Parameters.MuxChannelArray name, so
 * TechniqueSpecificArrays must have run first for the alias to hold.
 */
using CalnoRen.Devices;
using System.Buffers.Binary;
using System.Collections.Generic;
using CalnoRen.Techniques;
using System.Linq;
using static CalnoRen.MethodScript;

namespace CalnoRen
{
    public class MethodScriptCA : MethodScriptPotentialTimeMethod
    {
        public MethodScriptCA(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        private AmperometricDetection AmperometricMethod => this.Method as AmperometricDetection;

        protected TimeMethod CurrentTimeMethod => this.Method as TimeMethod;

        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> list;
            // In alternating mux mode the base list is discarded entirely and only the potential
            // and index variables are declared.
            if (this.Method.MuxMethod != MuxMethod.Alternatingly)
            {
                list = base.TechniqueSpecificVariables();
                // Charge and previous current are only declared when at least one charge limit is
                // enabled, matching the charge limits added in SetLimits.
                if (this.Method as AmperometricDetection is AmperometricDetection method && (method.UseChargeLimitMax || method.UseChargeLimitMin))
                {
                    list.Add(Parameters.ChargeVariable);
                    list.Add(Parameters.PreviousCurrentValue);
                }
            }
            else list = new List<string> { Parameters.PotentialVariable, Parameters.IndexVariable };
            return list;
        }

        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            List<(string, int)> list = base.TechniqueSpecificArrays();
            if (this.Method.MuxMethod == MuxMethod.Alternatingly)
            {
                // use charge variable array since it is not needed:
                Parameters.MuxChannelArray = Parameters.ChargeVariable;
                // The array length equals the highest selected mux channel, the same count
                // appended to the loop arguments in SetMethodLoop.
                list.Add((Parameters.MuxChannelArray, this.Method.MaxMuxChannelSelected));
            }
            return list;
        }

        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn)
            {
                ToggleiRCompensation();
                // Picks the potential in priority order: the indexed versus-OCP value (a variable
                // name in the editor, a number otherwise), then the method potential when no value
                // is passed, then the given value; for example SetCell(true, 0.2f) without vsOCP
                // emits ConvertValue(0.2).
                string valueString = vsOCP && this.Method.OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue(CurrentTimeMethod.VersusOCPPotential)) : (float.IsNaN(value) ? ConvertValue(CurrentTimeMethod.Potential) : ConvertValue(value));
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, valueString, _indentation));
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
            }
            else
            {
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
                ToggleiRCompensation(false);
            }
        }

        protected override void SetEquilabration()
        {
            // stop the stirrer
            if (this.Method.UseStirrer) SetStirrer(false);
            if (this.Method.EquilibrationTime > 0F)
            {
                // Same choice as in SetCell, except there is no explicit value, so without
                // versus-OCP the method potential is used; limits are disabled during
                // equilibration.
                string valueString = IsVersusOCP && CurrentTimeMethod.OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue(CurrentTimeMethod.VersusOCPPotential)) : ConvertValue(CurrentTimeMethod.Potential);
                SetDigitalTrigger(this.Method.UseTriggerOnEquil, this.Method.TriggerValueOnEquil);
                ApplyPotential(this.Method.EquilibrationTime, float.NaN, MeasurementLoopStages.Equilibration, applyLimits: false, vsOCPvar: valueString);
            }
        }

        protected override void InitCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            // The cast throws InvalidCastException if the method does not implement IChargeLimits;
            // charge setup runs before the base initialisation.
            InitChargeVariables((IChargeLimits)this.Method);
            base.InitCalculatedVariables(currentMeasurementLoopStage);
        }

        protected override float[] VsOCPValues => new[] { AmperometricMethod.Potential };

        protected override void SetMethodLoop()
        {
            string valueString = IsVersusOCP && AmperometricMethod.OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue(AmperometricMethod.VersusOCPPotential)) : ConvertValue(AmperometricMethod.Potential);
            // The last argument is the loop duration, RunTime plus IntervalTime, so a run time of
            // 10 and interval of 0.1 give 10.1.
            string[] parameters = new[] { Parameters.PotentialVariable, Parameters.CurrentVariable, valueString, ConvertValue(AmperometricMethod.IntervalTime), ConvertValue(AmperometricMethod.RunTime + AmperometricMethod.IntervalTime) };
            if (this.Method.MuxMethod != MuxMethod.Alternatingly) SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ChronoAmperometry, parameters, true);
            else
            {
                // The current variable slot is replaced by the mux channel array, and the charge
                // variable and channel count are appended for the alternating command.
                parameters[1] = Parameters.MuxChannelArray;
                parameters = parameters.Append(Parameters.ChargeVariable).Append($"{this.Method.MaxMuxChannelSelected}").ToArray();
                SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ChronoAmperometryAlternatingMux, parameters, true);
            }
        }

        protected override void SendPacket(IEnumerable<string> variables)
        {
            // set mux array packet with alternating mux method in chronoamperometry.
            if (this.Method.MuxMethod != MuxMethod.Alternatingly) base.SendPacket(variables);
            else SendAlternatingMuxCAPacket();
        }

        protected override void UpdateCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Charge is updated before the base step so the base calculations see the new value.
            UpdateChargeVariable((IChargeLimits)this.Method);
            base.UpdateCalculatedVariables(currentMeasurementLoopStage);
        }

        protected override void SetLimits(bool inMeasurement)
        {
            // Set before any SetLimits call so the current limit and both charge limits below are
            // built with this factor.
            _limitFactor = 1e-6f;
            SetLimits(Parameters.CurrentVariable, LimitAction.Abort);
            // Charge limits only apply inside the measurement loop, where the charge variable is
            // updated.
            if (inMeasurement)
            {
                if (AmperometricMethod.UseChargeLimitMax) SetLimits(Parameters.ChargeVariable, AmperometricMethod.ChargeLimitMax, "charge", LimitAction.Abort);
                if (AmperometricMethod.UseChargeLimitMin) SetLimits(Parameters.ChargeVariable, AmperometricMethod.ChargeLimitMin, "charge", LimitAction.Abort);
            }
        }
    }
}
