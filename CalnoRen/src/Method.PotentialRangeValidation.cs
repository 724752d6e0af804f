/*
 * Checks a method's potential, current-range, IR drop compensation and sampling settings against a
 * device's capabilities, and collects problems as MethodError entries. Most checks start from
 * GetPotentialBounds, which evaluates the lambdas from the overridable GetPotentialRangeParameters
 * and keeps the lowest and highest. Expressions are kept instead of plain values so that error
 * messages can name the parameters through DescribeExpression. CalculateBipotLimits and
 * CalculateTechniqueBounds turn a min/max span into allowed bipot ranges, used both by the bipot
 * validator and by GetExpectedPotentialRange, which may collapse the range to one
 * working-electrode potential. GetMSVariableNames and ValidateMaxSamplingRate together decide how
 * many MethodScript variables fit the sample processing window. ValidateMaxSamplingRate briefly
 * switches the shared ActiveSignalTrainConfiguration to HighSpeed and restores it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalnoRen.Techniques;
using System.ComponentModel;
using System.Linq.Expressions;
using CalnoRen.Devices;
using System.Reflection;

namespace CalnoRen
{
    /// <summary>
    /// Method that can be performed. Inherit <see cref="Techniques.ElectrochemicalMethod"/> for Electrochemical methods, inherit <see cref="Techniques.ImpedimetricMethod"/> for EIS methods.
    /// </summary>
    public abstract partial class Method : INotifyPropertyChanged
    {
        #region Methods for Validation

        /// <summary>
        /// Returns an empty list unless both the device and the method enable IR drop compensation.
        /// Otherwise it checks the current-range setup, then warns about compensation resolution,
        /// with separate formulas for MethodScript devices and for other devices.
        /// </summary>
        private IEnumerable<MethodError> ValidateIRDropComp(DeviceCapabilities capab)
        {
            var errors = new List<MethodError>();
            bool useComp = capab.SupportsIRDropComp && UseIRDropComp;
            if (useComp)
            {
                //Check minimum and maximum current range are the same
                bool isSingleCurrentRange = Ranging.MaximumCurrentRange != Ranging.MinimumCurrentRange;
                // The flag is true when the maximum and minimum current ranges differ, and that
                // case is the one reported.
                if (isSingleCurrentRange)
                {
                    errors.Add(new MethodError("For IR drop compensation, the minimum and maximum current ranges must be the same.", enumTechniqueParameter.None));
                }

                //Check CellOnAfterMeasurement
                bool cellOffAfter = CellOnAfterMeasurement;
                // Adds an error when the cell stays on after the measurement. No isFatal argument
                // is passed, unlike the resolution warnings below, which all pass isFatal: false.
                if (cellOffAfter)
                {
                    errors.Add(new MethodError("For IR drop compensation, the CellOnAfterMeasurement should not be used. Temporarily the cell is turned off between linear sweep voltammetry methods. .", enumTechniqueParameter.None));
                }

                if (capab is MethodScriptDeviceCapabilities msCapab)
                {
                    // Both configured ranges are snapped to the nearest range the device can
                    // apply, so each Factor used below matches a range the device really has.
                    var currentRange = Ranging.MaximumCurrentRange.Nearest(capab.SupportedAppliedRanges);
                    var currentRangeMin = Ranging.MinimumCurrentRange.Nearest(capab.SupportedAppliedRanges);
                    // Worked example: with 1000 Ohm and a Factor of 1000, this gives
                    // 1000*1000/1e6/2 = 0.5, which gives no warning. With 5000 Ohm it gives 2.5,
                    // which is above 1 and warns.
                    var resMaxCR = IRDropCompRes * currentRange.Factor / 1e+6f / 2f; //*2 to be safe
                    // The cast to ushort truncates, so any product below 1 becomes 0 and triggers
                    // the first warning below. Values 1 to 9 trigger the second warning, and 10 or
                    // more pass.
                    var resMinCR = (ushort)(IRDropCompRes * currentRangeMin.Factor / 1e+6f / 2f * msCapab.IRDropCompensationResolutionFactor); //*2 to be safe and *factor since it is measured multiple times
                    bool resIsTooHighForMaximumCR = resMaxCR > 1f;
                    if (resIsTooHighForMaximumCR)
                    {
                        errors.Add(new MethodError($"For a compensation resistance of {IRDropCompRes} Ohm, the current range [{Ranging.MaximumCurrentRange.ToString()}] is potentially too high.\n" +
                            $"The potential reported will have incorrect values. This occurs when the compensation resistance is larger or close to the potential in the measurement cell.\n" +
                            $"Consider increasing the maximum current range to {currentRange} to overcome this limitation. If the technique is detecting exceptionally high current, consider increasing the compensation resistance value.", enumTechniqueParameter.None, isFatal: false));
                    }

                    if (resMinCR == 0)
                    {
                        errors.Add(new MethodError($"For a compensation resistance of {IRDropCompRes} Ohm, the current range [{Ranging.MinimumCurrentRange.ToString()}] is potentially too high.\n" +
                            $"The potential reported will have incorrect values for low current because the compensation resistance is assumed to be 0.\n" +
                            $"Consider decreasing the minimum current range to {currentRangeMin} to resolve this resolution limitation. If the technique is detecting exceptionally high current, consider increasing the compensation resistance value.", enumTechniqueParameter.None, isFatal: false));
                    }
                    else if (resMinCR < 10)
                    {
                        // Reverses the scaling of resMinCR: it divides by the resolution factor,
                        // multiplies by 2e6 and divides by Factor. This turns the truncated
                        // integer back into the resistance it really stands for, and the message
                        // reports that value.
                        var val = resMinCR / (float)msCapab.IRDropCompensationResolutionFactor * 2e+6f / currentRangeMin.Factor;
                        errors.Add(new MethodError($"For the given compensation resistance, the current range [{Ranging.MinimumCurrentRange.ToString()}] is potentially too high.\n" +
                            $"The potential reported will have incorrect values for low current due to the resolution of the compensation resistance.\n" +
                            $"The effective minimum compensation resistance will be set to: {val} Ohm. " +
                            $"Consider decreasing the minimum current range to {currentRangeMin} to resolve this resolution limitation. If the technique is detecting exceptionally high current, consider increasing the compensation resistance value or using the 'UncalibratedCurrent' dataset. The potential reported using the 'UncalibratedCurrent' dataset is not affected by the IRDropCompensation implementation.", enumTechniqueParameter.None, isFatal: false));
                    }
                }
                else
                {
                    // Here there is no halving and no snapping to supported ranges. With a Factor
                    // of 1000 the threshold is 1e6/1000 = 1000 Ohm.
                    if (IRDropCompRes > 1e+06 / Ranging.MaximumCurrentRange.Factor)
                    {
                        errors.Add(new MethodError($"For a compensation resistance of {IRDropCompRes} Ohm, the current range [{Ranging.MaximumCurrentRange.ToString()}] is potentially too high.\n" +
                            $"The potential reported will have incorrect values. This occurs when the compensation resistance is larger or close to the potential in the measurement cell.\n" +
                            $"Consider increasing the maximum current range to overcome this limitation. If the technique is detecting exceptionally high current, consider increasing the compensation resistance value.", enumTechniqueParameter.None, isFatal: false));
                    }
                    // Scales the resistance's share of 1e6/Factor by IRDropCompMaxValue. Unlike
                    // the MethodScript branch, it rounds before the ushort cast. Example: 100 Ohm
                    // against a threshold of 1000 Ohm gives 0.1 times the max value, which warns
                    // when the result is under 10.
                    if ((ushort)Math.Round((IRDropCompRes / (1e+06 / Ranging.MinimumCurrentRange.Factor)) * capab.IRDropCompMaxValue) < 10)
                    {
                        errors.Add(new MethodError($"For a compensation resistance of {IRDropCompRes} Ohm, the current range [{Ranging.MinimumCurrentRange.ToString()}] is potentially too high.\n" +
                            $"The potential reported will have incorrect values for low current because the compensation resistance is assumed to be 0.\n" +
                            $"Consider decreasing the minimum current range to overcome the resolution of the compensation resistance limitation. If the technique is detecting exceptionally high current, consider increasing the compensation resistance value or using the 'UncalibratedCurrent' dataset. The potential reported using the 'UncalibratedCurrent' dataset is not affected by the IRDropCompensation implementation.", enumTechniqueParameter.None, isFatal: false));
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Returns no errors when the method has no active potentials. Otherwise it compares the
        /// span max - min with the EmStatPico MaxPotentialRange and emits one non-fatal warning,
        /// with a remark that depends on the mode.
        /// </summary>
        private List<MethodError> ValidatePotentialWindow(DeviceCapabilities capab, bool isVersusOCPStep)
        {
            var errors = new List<MethodError>();
            GetPotentialBounds(out var expectedSetpointMin, out var expectedSetpointMax, isVersusOCPStep);

            if (expectedSetpointMin == null || expectedSetpointMax == null)
            {
                return errors;
            }

            // Each Compile().Invoke() reads the current property value through the captured
            // lambda, so the span always reflects the settings as they are now.
            var maxDiff = expectedSetpointMax.Compile().Invoke() - expectedSetpointMin.Compile().Invoke();

            //check if expected E_Cell setpoint is within limits for EmStatPico
            var maxE_CellPotentialRange = (capab as EmStatPicoCapabilities).MaxPotentialRange;
            if (maxDiff > maxE_CellPotentialRange)
            {
                var errorStr = $"Setpoint has to stay between +/-{maxE_CellPotentialRange}V of the reference electrode during the measurement (assuming an offset of 0).\n" +
                    $"Calculated span from measurement: {DescribeExpression(expectedSetpointMin.Body)} to {DescribeExpression(expectedSetpointMax.Body)}";
                // LowSpeed adds a remark only when OverridePGStatMode is set. HighSpeed adds one
                // only when the sampling check reports nothing. Any other mode leaves the message
                // unchanged.
                switch (PGStatMode)
                {
                    case MethodScript.PGStatModes.LowSpeed:
                        if (OverridePGStatMode)
                        {
                            errorStr += "\nRemark: PGStat mode override is enabled, please ensure the potentiostat will be set to HighSpeed if applicable (See: Potentiostat specification and settings for the conditions that are applicable to your setup).";
                        }
                        break;
                    case MethodScript.PGStatModes.HighSpeed:
                        // Runs the whole sampling-rate validation again, but only uses whether it
                        // returned any errors.
                        bool FullPotentialRangeSupportedInHighSpeed = !ValidateMaxSamplingRate(capab as MethodScriptDeviceCapabilities, isVersusOCPStep).Any();
                        if (FullPotentialRangeSupportedInHighSpeed)
                        {
                            // Dots in the data-rate text are replaced with spaces so that it reads
                            // as part of this sentence.
                            errorStr += $"\nRemark: Extended potential range present a (maximum) {MSMaxDataRateOrBandwidthErrorMessage.Replace('.', ' ')} restriction, please ensure applicable sampling rate (see previous error messages) and/or use a different PGStatMode.";
                        }
                        break;
                }
                errors.Add(new MethodError(errorStr, enumTechniqueParameter.None, isFatal: false));
            }
            return errors;
        }

        /// <summary>
        /// Checks the same span limit as ValidatePotentialWindow as a warning, then checks
        /// BiPotPotential against the bipot range for the current mode as a fatal error.
        /// </summary>
        private IEnumerable<MethodError> ValidateBipotPotentials(DeviceCapabilities capab, bool isVersusOCPStep)
        {
            List<MethodError> errors = new List<MethodError>();
            GetPotentialBounds(out var expectedSetpointMin, out var expectedSetpointMax, isVersusOCPStep);
            if (expectedSetpointMin == null || expectedSetpointMax == null)
            {
                return errors;
            }
            var setpointMin = expectedSetpointMin.Compile().Invoke();
            var setpointMax = expectedSetpointMax.Compile().Invoke();

            var maxDiff = setpointMax - setpointMin;

            //check if expected E_Cell setpoint is within limits for EmStatPico
            var maxE_CellPotentialRange = (capab as EmStatPicoCapabilities).MaxPotentialRange;
            if (maxDiff > maxE_CellPotentialRange)
            {
                errors.Add(new MethodError($"Setpoint has to stay between +/-{maxE_CellPotentialRange}V of the reference electrode during the measurement (assuming an offset of 0).\n" +
                    $"Calculated span from measurement: {DescribeExpression(expectedSetpointMin.Body)} to {DescribeExpression(expectedSetpointMax.Body)}", enumTechniqueParameter.None, isFatal: false));
            }

            if (BipotModePS == EnumCalnoRenBipotMode.constant)
            {
                // Constant mode uses the third and fourth outputs, the E_dc bounds. For a
                // -0.5..0.5 V span these are about -1.04725 and 1.1 V (see the trace in
                // CalculateBipotLimits).
                CalculateBipotLimits(setpointMin, setpointMax, out _, out _, out var minAuxREWEDc, out var maxAuxREWEDc, out _, out _);

                if (BiPotPotential > maxAuxREWEDc || BiPotPotential < minAuxREWEDc)
                {
                    errors.Add(new MethodError($"Bipot potential exceeds the physically possible range. Bi-potential can be set from {minAuxREWEDc}V to {maxAuxREWEDc}V.\n" +
                    $"Calculated span from measurement: {DescribeExpression(expectedSetpointMin.Body)} to {DescribeExpression(expectedSetpointMax.Body)}", enumTechniqueParameter.BipotPotential, isFatal: true));
                }
            }
            else
            {
                //constant difference between the 2 electrodes
                CalculateTechniqueBounds(setpointMin, setpointMax, out _, out _, out var minDc, out var maxDc, out _);

                // Keeps a 0.05 V margin inside the offset bounds. Example: with minDc -1.7 and
                // maxDc 1.6, the accepted range is -1.65 to 1.55 V.
                if (BiPotPotential > maxDc - 0.05f || BiPotPotential < minDc + 0.05f)
                {
                    errors.Add(new MethodError($"Bipot potential exceeds the physically possible range. Bi-potential can be set from {minDc + 0.05f}V to {maxDc - 0.05f}V.\n" +
                    $"Calculated span from measurement: {DescribeExpression(expectedSetpointMin.Body)} to {DescribeExpression(expectedSetpointMax.Body)}", enumTechniqueParameter.BipotPotential, isFatal: true));
                }
            }
            return errors;
        }

        /// <summary>
        /// Validate the minimum current range versus the method limits.
        /// </summary>
        /// <param name="capab"></param>
        /// <param name="errors"></param>
        protected void ValidateMinimumCurrentRangeBandwidth(DeviceCapabilities capab, List<MethodError> errors)
        {
            // Impedimetric and potentiometric methods skip this bandwidth check entirely.
            if (this is ImpedimetricMethodBase || this is IPotentiometric)
            {
                return;
            }

            // Runs only for MethodScript devices that provide a bandwidth table per current range.
            if (capab is MethodScriptDeviceCapabilities msCapab && msCapab.GetBandwidthForCurrentRange() != null)
            {
                // The bipot branch applies only when the method asks for the BipotWE extra value
                // and the device supports it for this method's ID.
                if ((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && (capab.GetExtraValueMasks()[this.GetMethodID()] & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                {
                    //bipot may use different current ranges
                    var brange = (capab is MethodScriptDeviceCapabilities ms && ms.SupportsBipotAutoranging ? BipotRanging.MinimumCurrentRange : BiPotCR);

                    // Picks the lower of the main and bipot minimum ranges, because the lower
                    // range is the one that limits bandwidth.
                    var nchanges = Ranging.MinimumCurrentRange < brange ? Ranging.MinimumCurrentRange : brange;

                    // That range's bandwidth must be at least Bandwidth/2.197. For example, a
                    // Bandwidth of 1000 needs at least about 455.2. The message adds "(BiPot)"
                    // when the bipot range is the limiting one.
                    if (msCapab.GetBandwidthForCurrentRange()[nchanges.Range] < Bandwidth / 2.197)
                    {
                        errors.Add(new MethodError($"For the given Bandwidth, the technique must not use a current range lower than {nchanges}{(brange == nchanges ? " (BiPot)" : string.Empty)}. \n Current range is not validated assuming a {MSMaxDataRateOrBandwidthErrorMessage} restriction due to the shortest measurement duration seen.", enumTechniqueParameter.None, isFatal: true));
                    }
                }
                else if (msCapab.GetBandwidthForCurrentRange()[Ranging.MinimumCurrentRange.Range] < Bandwidth / 2.197 && !(this is ImpedimetricMethodBase || this is IPotentiometric))
                {
                    errors.Add(new MethodError($"For the given Bandwidth, the technique must not use a current range lower than {Ranging.MinimumCurrentRange}. \n Current range is not validated assuming a {MSMaxDataRateOrBandwidthErrorMessage} restriction due to the shortest measurement duration seen.", enumTechniqueParameter.None, isFatal: true));
                }
            }
        }

        /// <summary>
        /// A member access becomes that member's Description attribute. Any other node is treated
        /// as a binary expression whose two sides are described recursively and joined with "+",
        /// whatever the operator is.
        /// </summary>
        private string DescribeExpression(Expression expr)
        {
            if (expr is MemberExpression memberEx)
            {
                return memberEx.Member.GetCustomAttribute<DescriptionAttribute>().Description;
            }
            var binEx = expr as BinaryExpression;
            string description = DescribeExpression(binEx.Left);
            description += "+";
            description += DescribeExpression(binEx.Right);
            return description;
        }

        /// <summary>
        /// Get a list of expected potential values for this method.
        /// </summary>
        /// <param name="isVersusOCPStep"></param>
        /// <returns></returns>
        protected virtual List<Expression<Func<float>>> GetPotentialRangeParameters(bool isVersusOCPStep)
        {
            // Each lambda captures this, so values are read later, at evaluation time.
            // Conditioning and deposition potentials count when their time is above 0, and, for
            // versus-OCP methods, only during the versus-OCP step. The standby potential counts
            // only outside that step and only when the cell stays on.
            List<Expression<Func<float>>> expressions = new List<Expression<Func<float>>>();
            //If that potential is enabled during the measurement, add it to the list.
            if ((!IsVersusOCP && ConditioningTime > 0) || (IsVersusOCP && isVersusOCPStep && ConditioningTime > 0))
            {
                expressions.Add(() => ConditioningPotential);
            }

            if ((!IsVersusOCP && DepositionTime > 0) || (IsVersusOCP && isVersusOCPStep && DepositionTime > 0))
            {
                expressions.Add(() => DepositionPotential);
            }

            if (!isVersusOCPStep && CellOnAfterMeasurement)
            {
                expressions.Add(() => StandbyPotential);
            }

            return expressions;
        }

        /// <summary>
        /// Sets both outputs to null when there are no potentials. Otherwise it scans linearly and
        /// keeps the first expression on ties, because the comparisons are strict. Example: values
        /// 0.2, -0.5 and 0.8 give min -0.5 and max 0.8, and a single expression is both min and
        /// max.
        /// </summary>
        internal void GetPotentialBounds(out Expression<Func<float>> minExp, out Expression<Func<float>> maxExp, bool isVersusOCPStep)
        {
            var expressions = GetPotentialRangeParameters(isVersusOCPStep);
            if (expressions.Count == 0)
            {
                minExp = maxExp = null;
                return;
            }

            maxExp = minExp = expressions[0];
            for (var i = 1; i < expressions.Count; i++)
            {
                var newExp = expressions[i];

                if (minExp.Compile().Invoke() > newExp.Compile().Invoke())
                {
                    minExp = newExp;
                }

                if (maxExp.Compile().Invoke() < newExp.Compile().Invoke())
                {
                    maxExp = newExp;
                }
            }
        }

        /// <summary>
        /// Gets the minimum and maximum potentials uses for this scan. You can also supply a device capability to check the scan optimizer status.
        /// </summary>
        /// <param name="capabilities">Device capability is used to determine if the Scan Optimizer is on</param>
        /// <param name="min">Min potential that will be used during the measurement</param>
        /// <param name="max">Max potential that will be used during the measurement</param>
        /// <param name="isVersusOCPStep">Set to true if this scan is done part of a 'versus OCP' applied potential technique</param>
        public void GetExpectedPotentialRange(DeviceCapabilities capabilities, out float min, out float max, bool isVersusOCPStep = false)
        {
            // OpenCircuitPotentiometry without setpoints reports 0 V for both bounds. Any other
            // method without potentials throws. Otherwise the evaluated bounds may still be
            // replaced by the bipot adjustment.
            GetPotentialBounds(out var exp_min, out var exp_max, isVersusOCPStep);
            if (exp_min == null || exp_max == null)
            {
                if (this is OpenCircuitPotentiometry)
                {
                    //This Method does not have any potential setpoints, setting min and max to 0V (normal potentiometry measurement)
                    min = max = 0;
                    return;
                }
                else
                {
                    throw new NullReferenceException("Triggered technique does not contain any potential parameters.");
                }
            }
            min = exp_min.Compile().Invoke();
            max = exp_max.Compile().Invoke();

            AdjustPotentialRange(capabilities, ref min, ref max);
        }

        /// <summary>
        /// Changes nothing unless the method requests BipotWE and the device has bipot enabled.
        /// When it applies, both min and max become the same single working-electrode potential.
        /// </summary>
        private void AdjustPotentialRange(DeviceCapabilities capabilities, ref float min, ref float max)
        {
            if (!((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && capabilities.EnableBipot))
            {
                return;
            }

            if (BipotModePS == EnumCalnoRenBipotMode.constant)
            {
                CalculateBipotLimits(min, max, out var minAuxREWEDc, out var maxAuxREWEDc, out _, out _, out var E_Prog_AuxWE_RE, out var E_dc);

                // Uses the first two outputs of CalculateBipotLimits as clamp bounds, unlike
                // ValidateBipotPotentials, which uses the third and fourth. The result is the
                // midpoint of the cramping value and the span midpoint, clamped into
                // [minAuxREWEDc, maxAuxREWEDc].
                float cramping = E_Prog_AuxWE_RE - BiPotPotential + maxAuxREWEDc;
                float Epr_WE = Math.Max(Math.Min((cramping + E_dc) / 2f, maxAuxREWEDc), minAuxREWEDc);

                min = max = Epr_WE;
            }
            else
            {
                //constant difference between the 2 electrodes
                CalculateTechniqueBounds(min, max, out var Epr_WE, out var Epr_AuxWE, out var minDc, out var maxDc, out var E_prog_Auxre_WE);

                // A zero bipot offset leaves the evaluated range unchanged.
                if (BiPotPotential == 0)
                {
                    return;
                }
                else if (BiPotPotential > 0)
                {
                    // Iop works out to (x + max(min(Ipr, headroom), 0)) / 2, since the branch
                    // always picks the smaller of Ipr and headroom. The result is capped at
                    // Epr_WE.
                    float x = maxDc - BiPotPotential;
                    /* cramping fix */
                    float Ipr = Math.Min(min + Epr_AuxWE + 1.3f - 0.2f, E_prog_Auxre_WE + 1.3f - 0.8189f);
                    float headroom = 2.36615f - max - Epr_AuxWE - 1.3f;
                    /* determine Io */
                    float Iop;
                    if (headroom > Ipr)
                    {
                        Iop = (x + Math.Max(Ipr, 0f)) / 2f;
                    }
                    else
                    {
                        Iop = (x + Math.Max(headroom, 0f)) / 2f;
                    }
                    min = max = Math.Min(Epr_AuxWE + Iop, Epr_WE);
                }
                else
                {
                    // Mirror of the positive case: x is measured from the lower offset bound, and
                    // the result is floored at Epr_AuxWE instead of capped.
                    float x = BiPotPotential - minDc;
                    /* cramping fix */
                    float Ipr = Math.Min(min + Epr_AuxWE + 1.3f - 0.2f, E_prog_Auxre_WE + 1.3f - 0.8189f);
                    float headroom = 2.36615f - max - Epr_AuxWE - 1.3f;
                    /* determine Io */
                    float Iop;
                    if (headroom > Ipr)
                    {
                        Iop = (x + Math.Max(Ipr, 0f)) / 2f;
                    }
                    else
                    {
                        Iop = (x + Math.Max(headroom, 0f)) / 2f;
                    }
                    min = max = Math.Max(Epr_WE - Iop, Epr_AuxWE);
                }
            }
        }

        /// <summary>
        /// Works from the span midpoint E_dc and the half-span. Trace for min -0.5, max 0.5: the
        /// anti-cramping value is 1.3, the min offset -0.56615 is clamped to -0.5, and the max
        /// offset is min(0.4811, 0.6) = 0.4811.
        /// </summary>
        private void CalculateBipotLimits(float min, float max, out float minOffsetConstantDc, out float maxOffsetConstantDc, out float E_dc_minOffsetConstantDc, out float E_dc_maxOffsetConstantDc, out float E_Prog_AuxWE_RE, out float E_dc)
        {
            E_dc = (min + max) / 2f;
            float E_cell_offset = E_dc;

            var E_cell_diff = Math.Abs(max - min) / 2f;

            float E_Prog_AntiCramping = 1.3f + E_cell_offset;

            minOffsetConstantDc = Math.Min(Math.Max(E_Prog_AntiCramping + E_cell_diff - 2.36615f, -0.5f), 1.0f);
            maxOffsetConstantDc = Math.Min(Math.Max(Math.Min(E_Prog_AntiCramping - 0.8189f, E_Prog_AntiCramping - E_cell_diff - 0.200f), -0.5f), 1.0f);

            // Continuing the trace: Epr_Auxwe = 0.8189, which gives E_dc bounds of -1.04725 and
            // 0.1189, so E_Prog_AuxWE_RE = -0.464175.
            float Epr_Auxwe = E_Prog_AntiCramping - maxOffsetConstantDc;
            E_dc_minOffsetConstantDc = Epr_Auxwe + E_cell_diff - 2.36615f;
            E_dc_maxOffsetConstantDc = Epr_Auxwe - E_cell_diff - 0.200f;
            // The average uses the upper E_dc bound derived from the max offset. The next two
            // lines then recompute that output from the min offset, which gives 1.1 in the trace.
            E_Prog_AuxWE_RE = (E_dc_minOffsetConstantDc + E_dc_maxOffsetConstantDc) / 2f;

            Epr_Auxwe = E_Prog_AntiCramping - minOffsetConstantDc;
            E_dc_maxOffsetConstantDc = Epr_Auxwe - E_cell_diff - 0.200f;
        }

        /// <summary>
        /// The inputs min and max only set E_prog_Auxre_WE; every other output depends only on the
        /// technique's offset bounds. The base GetTechniqueOffsetBounds throws, so only overriding
        /// techniques can use this.
        /// </summary>
        private void CalculateTechniqueBounds(float min, float max, out float Epr_WE, out float Epr_AuxWE, out float minOffsetConstantDc, out float maxOffsetConstantDc, out float E_prog_Auxre_WE)
        {
            float mid = (min + max) / 2f;
            E_prog_Auxre_WE = mid;
            GetTechniqueOffsetBounds(out float p1, out float p2);
            // Orders the bounds so that p1 is never above p2.
            if (p1 >= p2)
            {
                float t = p2;
                p2 = p1;
                p1 = t;
            }
            float Potential_AuxRE_diff = (p1 + p2) / 2f; //The (WE and Auxwe) value that needs to be applied for (Vs Aux_RE WE) to be 0
            // Trace with bounds -0.4 and 0.6: center 0.1 and I = 0.6. This gives minOffset
            // max(-1.8, -1.7) = -1.7 and maxOffset 1.6.
            var I = (2.2f - Math.Abs(p2 - p1)) / 2f;
            var minCrampingChange = -1.1f - I - Potential_AuxRE_diff;
            minOffsetConstantDc = Math.Max(minCrampingChange, -1.7f);//checks minimum crampingchange
            maxOffsetConstantDc = Math.Min(1.1f + I - Potential_AuxRE_diff, 1.6f);//checks maximum crampingchange
            Epr_WE = Potential_AuxRE_diff + I;
            var Epr_AuxRE = -1.75f - minCrampingChange;
            Epr_AuxWE = Math.Max(Potential_AuxRE_diff - I, -0.5f);
            // Continuing the trace: Epr_AuxRE = 0.05 and Epr_AuxWE = -0.5, so Epr_WE =
            // max(min(0.7, 0.65), -0.5) = 0.65.
            Epr_WE = Math.Max(Math.Min(Epr_WE, Epr_WE - Epr_AuxRE), Epr_AuxWE);
        }

        /// <summary>
        /// Gets the potential window offset bounds used for the synchronous bipot mode.
        /// </summary>
        /// <param name="min">Minimum potential offset.</param>
        /// <param name="max">Maximum potential offset.</param>
        /// <exception cref="NotSupportedException" />
        protected virtual void GetTechniqueOffsetBounds(out float min, out float max)
        {
            // Techniques that support the non-constant bipot mode must override this method.
            // Otherwise both bipot validation and the range adjustment throw.
            throw new NotSupportedException(this.ToString() + " does not support BI-poti.");
        }

        /// <summary>
        /// The tuples are (name, keep-flag, output order, priority). The list is sorted so that the
        /// last entry has the lowest Item4. While the sample window is too short for the current
        /// variable count, or for internal storage when that is used, the last entry is dropped.
        /// Dropping stops at the first entry whose Item2 is true.
        /// </summary>
        internal List<string> GetMSVariableNames(MethodScriptDeviceCapabilities msCapab)
        {
            List<(string, bool, int, int)> msVars = new List<(string, bool, int, int)>(DefaultMSVars(new MethodScriptParameters(msCapab)));

            int rVars;
            int NExtra = NExtraVars(msCapab);
            // The count includes the extra values, although only the default variables can be
            // dropped.
            rVars = msVars.Count + NExtra;
            float swin = GetSampleProcessingWindow();

            //Remove all lowest priority variables for which there is not enough memory
            msVars = msVars.OrderByDescending(n => n.Item4).ThenBy(n => n.Item3).ToList();
            while (swin < msCapab.MinSampleProcessingWindow(rVars).Item1
                || (SaveOnDevice && SupportsDeviceStorage(msCapab) && swin < msCapab.MinSampleProcessingWindowInternalStorage(rVars)))
            {
                //Take lowest priority var and try again
                var var = msVars.Last();
                if (!var.Item2)
                {
                    msVars.Remove(var);
                    rVars--;
                }
                else
                {
                    break;
                }
            }

            //Select the prioritized variables,ordered by priority
            msVars = msVars.OrderBy(n => n.Item3).ToList();
            // The survivors are returned by Item3 order, not by priority.
            return msVars.Select(r => r.Item1).ToList();
        }

        /// <summary>
        /// Check if sampling rate of the method fulfills the limits of the device.
        /// </summary>
        protected virtual IEnumerable<MethodError> ValidateMaxSamplingRate(MethodScriptDeviceCapabilities msCapab, bool isVersusOCPStep)
        {
            var errors = new List<MethodError>();
            // MixedMode supplies its own processing-window index. Other methods use how many
            // variables GetMSVariableNames kept, and the extra values are then added again below.
            int rVars = (this as MixedMode)?.GetProcessingWindowIndex(msCapab) ?? GetMSVariableNames(msCapab).Count;
            int NExtra = NExtraVars(msCapab);

            rVars += NExtra;

            //Test if current swin setting fit into minimum sampling rate
            var rLimits = msCapab.MinSampleProcessingWindow(rVars);
            var swin = GetSampleProcessingWindow();

            string additionalError = string.Empty;

            // The extended-range remark applies only to EmStatPico devices that are not already in
            // HighSpeed and are not running a bipot.
            var emStat = msCapab as EmStatPicoCapabilities;
            //validate sample rate in potential extended ranges high speed mode.
            if (emStat != null && PGStatMode != MethodScript.PGStatModes.HighSpeed && ((ExtraValueMsk & ExtraValueMask.BipotWE) != ExtraValueMask.BipotWE || !msCapab.EnableBipot))
            {
                try
                {
                    // rLimits was computed above under the current mode. This switch makes the
                    // call below read HighSpeed limits, and the finally block restores PGStatMode
                    // even if an exception occurs.
                    msCapab.ActiveSignalTrainConfiguration = MethodScript.PGStatModes.HighSpeed;

                    GetPotentialBounds(out var expressionMin, out var expressionMax, isVersusOCPStep);

                    if (expressionMin != null && expressionMax != null)
                    {
                        float maxDiff = expressionMax.Compile().Invoke() - expressionMin.Compile().Invoke();
                        //check if expected E_Cell setpoint is within limits for EmStatPico
                        float highSpeedMaxE_CellPotentialRange = emStat.MaxPotentialRange;
                        if (maxDiff > highSpeedMaxE_CellPotentialRange)
                        {
                            float maxSampleProcessingWindowForMethod = msCapab.MinSampleProcessingWindow(rVars).Item2;
                            // Adds 1 ms of tolerance to the HighSpeed limit before comparing. The
                            // resulting remark is shown only if one of the sampling-rate errors
                            // below is actually added.
                            float hspoamperometryWindow = maxSampleProcessingWindowForMethod + 0.001f;//add minimal tollerance
                            bool reachMethodSampleProcessingWindow = swin < hspoamperometryWindow;
                            if (reachMethodSampleProcessingWindow)
                            {
                                additionalError = $"\nRemark: Expected E_Cell span from measurement exceeds the potential range of +/-{emStat.MaxPotentialRange}V of the reference electrode during the measurement in High Speed mode is not supported (assuming an Offset of 0).\n" +
                                    $"Calculated span from measurement: {DescribeExpression(expressionMin.Body)} to {DescribeExpression(expressionMax.Body)}";
                            }
                        }
                    }
                }
                finally
                {
                    //reset implicit PGStatMode
                    msCapab.ActiveSignalTrainConfiguration = PGStatMode;
                }
            }

            //Check for R factor and expected sample rate.
            if (swin + 0.000001f < rLimits.Item1)//Fails minimal sample rate.
            {
                // The 1e-6 tolerance keeps tiny float differences from failing the check. The
                // suggested remedy depends on whether extra values add to the variable count.
                if (NExtra > 0)
                {
                    errors.Add(new MethodError("Settings exceeded. Disabling extra values could resolve this issue. Exceeded: " + MSMaxDataRateOrBandwidthErrorMessage + additionalError, enumTechniqueParameter.None, isFatal: false));
                }
                else
                {
                    errors.Add(new MethodError("Settings exceeded. Lowering the accuracy of the measurement by increasing the curve fitting window (BW) could resolve this issue. Exceeded: " + MSMaxDataRateOrBandwidthErrorMessage + additionalError, enumTechniqueParameter.None, isFatal: false));
                }
            }
            else if (swin + 0.000001f < rLimits.Item2)//Passes minimal sample rate, fails maximum without optimization.
            {
                // Passing Item1 but not Item2 means the rate fits only with optimization, so the
                // message suggests a pause instead.
                errors.Add(new MethodError("Settings exceeded. Waiting 100ms between measurements could resolve this issue. Exceeded: " + MSMaxDataRateOrBandwidthErrorMessage + additionalError, enumTechniqueParameter.None, isFatal: false));
            }

            // Storage limits are fatal. The HighSpeed remark is not appended to these messages.
            if (SaveOnDevice && msCapab.SupportsStorage)
            {
                float storageLimit = msCapab.MinSampleProcessingWindowInternalStorage(rVars);

                if (swin + 0.000001f < storageLimit)
                {
                    if (NExtra > 0)
                    {
                        errors.Add(new MethodError("Settings exceeded for internal memory. Extra values are not saved on the device. Disabling Extra Values could resolve this issue. Alternatively disable internal memory saving. Exceeded: " + MSMaxDataRateOrBandwidthErrorMessage, enumTechniqueParameter.None, isFatal: true));
                    }
                    else
                    {
                        errors.Add(new MethodError("Settings exceeded for internal memory. Lowering the accuracy of the measurement by increasing the curve fitting window (BW) could resolve this issue. Exceeded: " + MSMaxDataRateOrBandwidthErrorMessage, enumTechniqueParameter.None, isFatal: true));
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Number of extra variables.
        /// </summary>
        protected int NExtraVars(DeviceCapabilities capabilities)
        {
            ExtraValueMask capab;
            // Any failure while reading supported extra values is treated as none.
            try { capab = capabilities.GetSupportedExtraValues(this); } catch { capab = ExtraValueMask.None; }

            // Counts one variable for each of five flags present in both masks, with BipotWE also
            // requiring EnableBipot. The result therefore ranges from 0 to 5.
            var msk = ExtraValueMsk & capab; //take the intersection of the mask with device extravalues capab
            int ans = 0;
            if ((msk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput)
            {
                ans += 1;
            }
            if ((msk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && capabilities.EnableBipot)
            {
                ans += 1;
            }
            if ((msk & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential)
            {
                ans += 1;
            }
            if ((msk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE)
            {
                ans += 1;
            }
            if ((msk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
            {
                ans += 1;
            }

            return ans;
        }

        #endregion Methods for Validation

        #region Properties

        /// <summary>
        /// Period of the grid frequency.
        /// </summary>
        /// <value>Period in seconds.</value>
        public static float PowerLinePeriod
        {
            get
            {
                // Example: a PowerFreq of 50 gives 0.02 s, and 60 gives about 0.0167 s.
                float t = System.Convert.ToSingle(1f / PowerFreq);
                return t;
            }
        }

        /// <summary>
        /// Returns whether this method supports corrosion analysis.
        /// </summary>
        /// <value>True if this method supports corrosion analysis, else false</value>
        public bool SupportsCorrosion
        { get { return this is LinearSweep || this is CyclicVoltammetry || this is AmperometricDetection || this is SquareWave || this is Pulse || this is Potentiometry || this is ACVoltammetry || this is FastAmperometry || this is ImpedimetricMethod; } }

        /// <summary>
        /// Verify whether the Method supports correction Iu (uncompensated resistance).
        /// </summary>
        /// <value>True if the different techniques supports Iu correction, else False</value>
        public bool SupportsIRDropComp { get { return this is LinearSweep || this is CyclicVoltammetry || this is SquareWave || this is DifferentialPulse || this is NormalPulse || this is AmperometricDetection || this is MultistepAmperometry; } }

        #endregion Properties

        #region Wrappers

        internal virtual bool HasCurrentRangeLimits()
        {
            // && binds tighter than ||, so the OpenCircuitPotentiometry exclusion applies only to
            // the Potentiometry term.
            bool result = this is LinearSweep || this is CyclicVoltammetry || this is AmperometricDetection
                            || this is Potentiometry && !(this is OpenCircuitPotentiometry)
                            || this is Multistep || this is MixedMode || this is FastAmperometry || this is FastPotentiometry || this is LinearSweepPotentiometry;
            return result;
        }

        #endregion Wrappers
    }
}
