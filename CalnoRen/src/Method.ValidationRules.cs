/*
 * Checks a measurement method against a device's capabilities and collects every problem it finds
 * as a MethodError list, rather than stopping at the first one. Validate runs its checks in a
 * fixed order: current and potential ranges, multiplexer, device-family potential and sampling
 * checks, pretreatment limits, extra values, bipotentiostat, real-time limits, OCP, response time,
 * triggers, and finally technique and hardware-sync support. It appends the results of helpers
 * such as ValidateTriggerOut and ValidateCellSizeAndElectrodeArea along the way. Validation is not
 * purely read-only: for non-potentiometric methods it can overwrite the potential ranges with the
 * device's last supported range.
 */
using Newtonsoft.Json;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace CalnoRen
{
    /// <summary>
    /// Base class for all measurement methods.
    /// </summary>
    /// <remarks>
    /// Derived classes implement specific techniques with their measurement methods.
    /// </remarks>
    public abstract partial class Method : INotifyPropertyChanged
    {
        #region IumValidation

        /// <summary>
        /// Override this function in derived classes to return a validation result.
        /// </summary>
        /// <param name="capab"></param>
        /// <param name="isVersusOCP"></param>
        /// <returns></returns>
        protected virtual List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            // Every check below only appends to this list, so a caller receives all failing
            // conditions at once. An empty list means no check fired.
            List<MethodError> errors = new List<MethodError>();
            bool allChannelsDisabled = true;

            // The flag starts true and is cleared by any selected channel, so an empty
            // UseMuxChannel array also counts as all channels disabled.
            for (int i = 0; i < UseMuxChannel.Length; i++)
            {
                if (UseMuxChannel[i])
                {
                    allChannelsDisabled = false;
                }
            }

            // A single error covers all three current ranges: it is added if any one of maximum,
            // minimum or start is absent from the device's supported ranges.
            if (!capab.SupportedRanges.Contains(Ranging.MaximumCurrentRange) ||
                !capab.SupportedRanges.Contains(Ranging.MinimumCurrentRange) ||
                !capab.SupportedRanges.Contains(Ranging.StartCurrentRange))
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_IncorrectCurrentRange, enumTechniqueParameter.None, true));
            }

            //PotentiometryBase is not ISweep but starting measurement with other potential range causes AD2 reset
            bool isPotentiometry = this is IPotentiometric;
            // If any of the three potential ranges is unsupported, only potentiometric methods
            // report an error. Other methods are silently corrected in the else branch.
            if (capab.SupportedPotentialRanges.Contains(RangingPotential.MaximumPotentialRange) == false ||
                capab.SupportedPotentialRanges.Contains(RangingPotential.MinimumPotentialRange) == false ||
                capab.SupportedPotentialRanges.Contains(RangingPotential.StartPotentialRange) == false)
            {
                if (isPotentiometry)
                {
                    errors.Add(new MethodError(Resources.Ids.Error_Method_IncorrectPotentialRange, enumTechniqueParameter.None, true));
                }
                else
                {
                    // The chained assignment sets minimum, start and maximum to the same value,
                    // the last entry of SupportedPotentialRanges. This also satisfies the later
                    // min, max and start ordering checks on potential ranges.
                    RangingPotential.MinimumPotentialRange = RangingPotential.StartPotentialRange = RangingPotential.MaximumPotentialRange = capab.SupportedPotentialRanges.Last();
                }
            }

            // Ordering checks depend on the range types' comparison operators. An inverted min/max
            // pair reports one error here and may also trigger the start-range check below.
            if (Ranging.MinimumCurrentRange > Ranging.MaximumCurrentRange)
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_EstimatedMaximumCurrentBelowMinimumCurrent, enumTechniqueParameter.None, true));
            }

            if (RangingPotential.MinimumPotentialRange > RangingPotential.MaximumPotentialRange)
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_InvalidMinMaxPotentialRange, enumTechniqueParameter.None, true));
            }

            // The start current range must lie within the inclusive span from minimum to maximum.
            // Equal values pass.
            if (Ranging.StartCurrentRange < Ranging.MinimumCurrentRange || Ranging.StartCurrentRange > Ranging.MaximumCurrentRange)
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_InitialCurrentRangeOutsideMinMaxRange, enumTechniqueParameter.None, true));
            }

            if (RangingPotential.StartPotentialRange < RangingPotential.MinimumPotentialRange ||
                RangingPotential.StartPotentialRange > RangingPotential.MaximumPotentialRange)
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_InitialPotentialRangeOutsideMinMaxRange, enumTechniqueParameter.None, true));
            }

            // Multiplexer checks apply only when a mux mode is set. An empty channel selection is
            // reported first, so the alternating-support check runs only when at least one channel
            // is enabled.
            if (MuxMethod != MuxMethod.None)
            {
                if (allChannelsDisabled)
                {
                    errors.Add(new MethodError(Resources.Ids.Error_Method_MuxChannelNotSelected, enumTechniqueParameter.None, true));
                }
                else if (MuxMethod == MuxMethod.Alternatingly && !capab.SupportedAltMUXTechniques.Contains(this.Technique))
                {
                    // The device capabilities and this method are passed as format arguments, so
                    // their ToString output appears in the message.
                    errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_TechniqueDoesNotSupportAlternatingMux, capab, this), enumTechniqueParameter.None, true));
                }
            }

            // For EmStatPico devices, exactly one of the two potential helpers runs. The bipot
            // variant is used only when the BipotWE bits are all set in ExtraValueMsk and the
            // device has bipot enabled.
            if (capab is EmStatPicoCapabilities)
            {
                if ((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && capab.EnableBipot)
                {
                    errors.AddRange(ValidateBipotPotentials(capab, isVersusOCP));
                }
                else
                {
                    errors.AddRange(ValidatePotentialWindow(capab, isVersusOCP));
                }
            }

            // This is an else-if. A MethodScript device never reaches the CalnoRen4 storage check.
            if (capab is MethodScriptDeviceCapabilities mscap)
            {
                // Sampling-rate limits for MethodScript devices are delegated entirely to
                // ValidateMaxSamplingRate, which also receives the OCP flag.
                errors.AddRange(ValidateMaxSamplingRate(mscap, isVersusOCP));
            }
            else if (capab is CalnoRen4Capabilities && capab.SupportsStorage && SupportsDeviceStorage(capab) && SaveOnDevice)
            {
                // This applies only when the method stores data on the device. A sample processing
                // window below 0.0074999 adds an error whose final flag is false, unlike most
                // checks here.
                if (GetSampleProcessingWindow() < 0.0074999)
                {
                    errors.Add(new MethodError(Resources.Ids.Error_Method_IntervalTimeExceedMaxScanRate, enumTechniqueParameter.None, false));
                }
            }

            // The channel check is skipped for devices that expose zero or one potentiostat
            // channel flag. With several flags, the selected channel must be among them.
            if (Enum<PotentionstatChannels>.GetFlagCount(capab.SupportedPotentiostatChannels) > 1)
            {
                if (!capab.SupportedPotentiostatChannels.HasFlag(SelectedPotentiostatChannel))
                {
                    errors.Add(new MethodError(Resources.Ids.Error_Method_InvalidVoltammetricChannel, enumTechniqueParameter.None, true));
                }
            }

            // The three pretreatment durations share the same upper bound of 4000 and are checked
            // independently. Each error is tagged with its own technique parameter.
            if (DepositionTime > 4000)
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_DepositionTimeOutOfBounds, enumTechniqueParameter.DepositionTime, true));
            }

            if (ConditioningTime > 4000)
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_ConditioningTimeOutOfBounds, enumTechniqueParameter.ConditioningTime, true));
            }

            if (EquilibrationTime > 4000)
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_EquilibrationTimeOutOfBounds, enumTechniqueParameter.EquilibrationTime, true));
            }

            // Potential bounds for deposition and conditioning apply only when the matching time
            // is positive, so a zero time disables the check. Standby potential is checked only if
            // the cell stays on after the measurement.
            if (DepositionPotential > capab.MaxPotential && DepositionTime > 0)
            {
                errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_DepositionPotentialExceedMaxPotential, capab.MaxPotential), enumTechniqueParameter.DepositionPotential, true));
            }

            if (ConditioningPotential > capab.MaxPotential && ConditioningTime > 0)
            {
                errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_ConditioningPotentialExceedMaxPotential, capab.MaxPotential), enumTechniqueParameter.ConditioningPotential, true));
            }

            if (StandbyPotential > capab.MaxPotential && CellOnAfterMeasurement)
            {
                errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_CellOnPotentialExceedMaxPotential, capab.MaxPotential), enumTechniqueParameter.StandbyPotential, true));
            }

            // Lower-bound checks mirror the upper-bound ones above. The device's MinPotential is
            // inserted into the message.
            if (DepositionPotential < capab.MinPotential && DepositionTime > 0)
            {
                errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_DepositionPotentialOutOfBounds, capab.MinPotential), enumTechniqueParameter.DepositionPotential, true));
            }

            if (ConditioningPotential < capab.MinPotential && ConditioningTime > 0)
            {
                errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_ConditioningPotentialOutOfBounds, capab.MinPotential), enumTechniqueParameter.ConditioningPotential, true));
            }

            if (StandbyPotential < capab.MinPotential && CellOnAfterMeasurement)
            {
                errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_CellOnPotentialOutOfBounds, capab.MinPotential), enumTechniqueParameter.StandbyPotential, true));
            }

            // Devices that cannot sample several extra values at once allow at most one
            // extra-value flag. If the device lists this method's ID, only the flags it permits
            // for that method count.
            if (capab.SupportsMultipleExtraValues == false)
            {
                string method = GetMethodID();
                ExtraValueMask dev_mask;
                if (capab.GetMethodESPSelection().ContainsKey(method))
                {
                    ExtraValueMask method_mask = capab.GetMethodESPSelection()[method];
                    dev_mask = method_mask & ExtraValueMsk;
                }
                else
                {
                    dev_mask = ExtraValueMsk;
                }
                // Example: if the device permits two flags for this method and the method sets
                // both, the count is 2 and an error is added. The only multi-flag mask allowed is
                // exactly IForwardReverse.
                if (ClientConnection.CountFlags(typeof(ExtraValueMask), dev_mask) > 1 && dev_mask != ExtraValueMask.IForwardReverse)
                {
                    errors.Add(new MethodError(string.Format(Resources.Ids.Error_Method_TooManyExtraValues, capab), enumTechniqueParameter.None, true));
                }
            }

            ExtraValueMask capabExtraValueMsk;
            // Any exception from GetSupportedExtraValues is swallowed and treated as no supported
            // extra values. If the method then requests BipotWE, the check below reports bipot as
            // unsupported.
            try
            {
                capabExtraValueMsk = capab.GetSupportedExtraValues(this);
            }
            catch
            {
                capabExtraValueMsk = ExtraValueMask.None;
            }

            if ((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && capab.EnableBipot)
            {

                // An unsupported bipot reports one error, with the final flag false, and skips the
                // potential-magnitude checks. Those compare the absolute BiPotPotential, so the
                // sign is ignored.
                if (!capab.BiPotPresent || (capabExtraValueMsk & ExtraValueMask.BipotWE) != ExtraValueMask.BipotWE)
                {
                    errors.Add(new MethodError(Resources.Ids.Error_Method_BipotWENotSupported, enumTechniqueParameter.None, false));
                }
                else
                {
                    if (Math.Abs(BiPotPotential) > capab.MaxPotentialBipot)
                    {
                        errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_BipotWEPotentialTooHigh, capab.MaxPotentialBipot), enumTechniqueParameter.BipotPotential, true));
                    }

                    if (Math.Abs(BiPotPotential) < capab.MinPotentialBipot)
                    {
                        errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_BipotWEPotentialTooLow, capab.MinPotentialBipot), enumTechniqueParameter.BipotPotential, true));
                    }

                    // EmStatPico has two more requirements for bipot: LowSpeed PGStat mode and
                    // channel Ch0. A channel value of 0 is accepted as well.
                    if (capab is EmStatPicoCapabilities)
                    {
                        if (PGStatMode != MethodScript.PGStatModes.LowSpeed)
                        {
                            errors.Add(new MethodError(Resources.Ids.Error_Method_BipotWERequiresLowspeedMode, enumTechniqueParameter.None, true));
                        }

                        if (SelectedPotentiostatChannel != PotentionstatChannels.Ch0 && SelectedPotentiostatChannel != 0)
                        {
                            errors.Add(new MethodError(Resources.Ids.Error_Method_BipotWERequiresChannel0, enumTechniqueParameter.None, true));
                        }
                    }
                }
            }

            bool concurrentNotSupported = false;
            // Concurrent-sampling support is checked only when both the method and the device
            // include all SE2vsXPotential bits. Only MethodScript devices can set
            // concurrentNotSupported.
            if ((ExtraValueMsk & ExtraValueMask.SE2vsXPotential) == ExtraValueMask.SE2vsXPotential && (capabExtraValueMsk & ExtraValueMask.SE2vsXPotential) == ExtraValueMask.SE2vsXPotential)
            {
                if (capab is MethodScriptDeviceCapabilities emcap)
                {
                    concurrentNotSupported = !emcap.SupportsConcurrentSamplingOfExtraValues(ExtraValueMsk);
                }
            }

            if (concurrentNotSupported)
            {
                errors.Add(new MethodError(Resources.Ids.Error_Method_CannotSampleSE2vsX, enumTechniqueParameter.None, true));
            }

            if (capab is CalnoRen4Capabilities)
            {
                // On CalnoRen4, potentiostatic techniques may not request galvanostatic-only extra
                // values, and the reverse. This is decided by the two helper predicates.
                if (((this is LinearSweep || this is CyclicVoltammetry || this is AmperometricDetection || this is MultistepAmperometry || this is Chronocoulometry) && ExtraValueMskContainsAnyOrMorePStat(this.ExtraValueMsk))
                    ||
                    ((this is Potentiometry || this is MultistepPotentiometry || this is LinearSweepPotentiometry) && ExtraValueMskContainsAnyOrMoreGStat(this.ExtraValueMsk)))
                {
                    // One shared error, with the final flag false, is used for both directions of
                    // incompatibility.
                    errors.Add(new MethodError(Resources.Ids.Error_Method_IncompatibleExtraValues, enumTechniqueParameter.None, false));
                }
            }

            // The helper is an iterator, so its check runs while AddRange enumerates it, at this
            // point in the sequence.
            errors.AddRange(ValidateCellSizeAndElectrodeArea(capab));

            // Real-time limit checks form an if/else-if chain. A CalnoRen device type or hardware
            // sync reports a single error, and no range checks run in that case.
            if (UseLimitMaxValue || UseLimitMinValue || UsePretLimitMaxValue || UsePretLimitMinValue)
            {
                if (capab.DeviceType == enumDeviceType.CalnoRen)
                {
                    errors.Add(new MethodError(String.Format(Resources.Ids.Warning_RealTimeDataExtraction_NotSupportedByInstrument, capab), enumTechniqueParameter.None, true));
                }
                else if (UseHWSync)
                {
                    errors.Add(new MethodError(Resources.Ids.Error_RealTimeDataExtraction_IncompatibleWithSynchronisation, enumTechniqueParameter.None, true));
                }
                else if (MethodIsGalvanostatic)
                {
                    // In the galvanostatic branch, the limits are compared as absolute values
                    // against the device's MaxPotential. The variable names keep the word current.
                    float potRange = capab.MaxPotential;
                    float currentLimitMin = Math.Abs(LimitMinValue);
                    float currentLimitMax = Math.Abs(LimitMaxValue);
                    if (UseLimitMinValue && currentLimitMin > potRange)
                    {
                        errors.Add(new MethodError(String.Format(Resources.Ids.Warning_RealTimeDataExtraction_LimitOutsideRange, potRange), enumTechniqueParameter.Current, true));
                    }

                    if (UseLimitMaxValue && currentLimitMax > potRange)
                    {
                        errors.Add(new MethodError(String.Format(Resources.Ids.Warning_RealTimeDataExtraction_LimitOutsideRange, potRange), enumTechniqueParameter.Current, true));
                    }


                    // Range-relative checks run only when the device has more than one potential
                    // range, and only for a limit that is enabled and nonzero. A zero limit would
                    // make Log10 return negative infinity.
                    if (capab.SupportedPotentialRanges.Count > 1)
                    {
                        if (UseLimitMaxValue && LimitMaxValue != 0)
                        {
                            // The limit may not exceed 9.5 times the maximum potential range
                            // factor. For example, a factor of 1 rejects any limit above 9.5.
                            if (currentLimitMax > RangingPotential.MaximumPotentialRange.Factor * 9.5)
                            {
                                errors.Add(new MethodError(Resources.Ids.Warning_RealTimeDataExtraction_PositiveMaximumPotentialLargerMaximumPotentialRange, enumTechniqueParameter.None, true));
                            }
                            else if (Math.Round(Math.Log10(currentLimitMax) * 100.0) / 100.0 - Math.Round(Math.Log10(RangingPotential.MinimumPotentialRange.Factor) * 100.0) / 100.0 <= -4)
                            {
                                errors.Add(new MethodError(Resources.Ids.Error_RealTimeDataExtraction_PositiveMaximumPotentialLimitExceedMethodRange, enumTechniqueParameter.None, false));
                            }
                        }

                        if (UseLimitMinValue && LimitMinValue != 0)
                        {
                            if (currentLimitMin > RangingPotential.MaximumPotentialRange.Factor * 9.5)
                            {
                                errors.Add(new MethodError(Resources.Ids.Warning_RealTimeDataExtraction_NegativeMaximumPotentialLargerMaximumPotentialRange, enumTechniqueParameter.None, true));
                            }
                            else if (Math.Round(Math.Log10(currentLimitMin) * 100.0) / 100.0 - Math.Round(Math.Log10(RangingPotential.MinimumPotentialRange.Factor) * 100.0) / 100.0 <= -4)
                            {
                                errors.Add(new MethodError(Resources.Ids.Error_RealTimeDataExtraction_NegativeMaximumPotentialLimitExceedMethodRange, enumTechniqueParameter.None, false));
                            }
                        }
                    }
                }
                else
                {
                    // The absolute ceiling is MaxCurrent times the factor of the last supported
                    // range. For example, a MaxCurrent of 10 and a factor of 1000 give 10000.
                    float currentRange = capab.MaxCurrent * (capab.SupportedRanges.Last()).Factor;
                    float currentLimitMin = Math.Abs(LimitMinValue);
                    float currentLimitMax = Math.Abs(LimitMaxValue);
                    if (UseLimitMinValue && currentLimitMin > currentRange)
                    {
                        errors.Add(new MethodError(String.Format(Resources.Ids.Warning_RealTimeDataExtraction_LimitOutsideRange, currentRange), enumTechniqueParameter.Current, true));
                    }

                    if (UseLimitMaxValue && currentLimitMax > currentRange)
                    {
                        errors.Add(new MethodError(String.Format(Resources.Ids.Warning_RealTimeDataExtraction_LimitOutsideRange, currentRange), enumTechniqueParameter.Current, true));
                    }

                    // if limit max not zero && error/warning for giving max value above max range

                    if (UseLimitMaxValue && LimitMaxValue != 0)
                    {
                        // This is stricter than the ceiling above because it uses the method's own
                        // maximum current range factor. On EmStatPico, the final flag is true only
                        // when the limit also exceeds the bare factor; other devices always pass
                        // true.
                        if (currentLimitMax > (Ranging.MaximumCurrentRange.Factor * capab.MaxCurrent))
                        {
                            errors.Add(new MethodError(Resources.Ids.Warning_RealTimeDataExtraction_PositiveMaximumCurrentLargerMaximumCurrentRange, enumTechniqueParameter.None, capab is EmStatPicoCapabilities ? currentLimitMax > Ranging.MaximumCurrentRange.Factor : true));
                        }
                        else if (Math.Round(Math.Log10(currentLimitMax) * 100.0) / 100.0 - Math.Round(Math.Log10(Ranging.MinimumCurrentRange.Factor) * 100.0) / 100.0 <= -4)
                        {
                            errors.Add(new MethodError(Resources.Ids.Error_RealTimeDataExtraction_PositiveMaximumCurrentLimitExceedMethodRange, enumTechniqueParameter.None, false));
                        }
                    }

                    if (UseLimitMinValue && LimitMinValue != 0)
                    {
                        if (currentLimitMin > Ranging.MaximumCurrentRange.Factor * capab.MaxCurrent)
                        {
                            errors.Add(new MethodError(Resources.Ids.Warning_RealTimeDataExtraction_NegativeMaximumCurrentLargerMaximumCurrentRange, enumTechniqueParameter.None, capab is EmStatPicoCapabilities ? currentLimitMin > Ranging.MaximumCurrentRange.Factor : true));
                        }
                        else if (Math.Round(Math.Log10(currentLimitMin) * 100.0) / 100.0 - Math.Round(Math.Log10(Ranging.MinimumCurrentRange.Factor) * 100.0) / 100.0 <= -4)
                        {
                            errors.Add(new MethodError(Resources.Ids.Error_RealTimeDataExtraction_NegativeMaximumCurrentLimitExceedMethodRange, enumTechniqueParameter.None, false));
                        }
                    }

                    // This applies only to EmStat3P when the maximum current range is 100 mA.
                    // Equal min and max ranges give an error; otherwise an enabled limit above
                    // 15000 in magnitude gives a warning with the final flag false.
                    if (capab.DeviceType == enumDeviceType.EmStat3P && this.Ranging.MaximumCurrentRange.Range == CurrentRanges.cr100mA)
                    {
                        if (this.Ranging.MaximumCurrentRange == this.Ranging.MinimumCurrentRange)
                        {
                            errors.Add(new MethodError(Resources.Ids.Error_RealTimeDataExtraction_DisablePretreatmentForSingleAutorange, enumTechniqueParameter.None, true));
                        }
                        else if ((UseLimitMaxValue && (Math.Abs(LimitMaxValue) > 15000)) || (UseLimitMinValue && (Math.Abs(LimitMinValue) > 15000)))
                        {
                            errors.Add(new MethodError(Resources.Ids.Warning_RealTimeDataExtraction_AutorangeIssues, enumTechniqueParameter.None, false));
                        }
                    }
                }
            }

            // A measurement versus OCP cannot be combined with hardware sync or with alternating
            // mux. Both conditions are checked separately, so both errors can appear.
            if (isVersusOCP && UseHWSync)
            {
                errors.Add(new MethodError(Resources.Ids.Error_OCP_IncompatibleWithSynchronisation, enumTechniqueParameter.None, true));
            }

            if (isVersusOCP && this.MuxMethod == MuxMethod.Alternatingly)
            {
                errors.Add(new MethodError(Resources.Ids.Error_OCP_IncompatibleWithMuxAlternating, enumTechniqueParameter.None, true));
            }

            // float.MinValue is a sentinel for "not implemented". The value from GetResponseTime
            // only decides whether ValidateResponseTime runs and is not used otherwise.
            float minSamplingInterval = float.MinValue;
            try
            {

                // Only NotImplementedException is caught here. Any other exception from
                // GetResponseTime propagates out of Validate.
                minSamplingInterval = GetResponseTime(capab);
            }
            catch (NotImplementedException)
            {
            }

            if (!minSamplingInterval.Equals(float.MinValue))
            {
                // A null or empty string means the response time is acceptable. Any other text
                // becomes an error on IntervalTime, with the final flag false.
                var validationError = ValidateResponseTime(capab);
                if (!string.IsNullOrEmpty(validationError))
                {
                    errors.Add(new MethodError(validationError, enumTechniqueParameter.IntervalTime, false));
                }
            }

            // Any one of the four trigger options is enough to clash with an active mux mode or
            // with the stirrer. These two checks are independent.
            if (this.MuxMethod != MuxMethod.None && (UseTriggerOnEquil || UseTriggerOnStart || UseTriggerOnDelay || UseTriggerOnFinish))
            {
                errors.Add(new MethodError(Resources.Ids.Error_Trigger_IncompatibleWithMux, enumTechniqueParameter.None, true));
            }

            if (UseStirrer && (UseTriggerOnStart || UseTriggerOnDelay || UseTriggerOnEquil || UseTriggerOnFinish))
            {
                errors.Add(new MethodError(Resources.Ids.Error_Trigger_Stirrer, enumTechniqueParameter.None, false));
            }

            // Trigger values are checked bit by bit against the device's digital outputs. For
            // non-MethodScript devices, this contributes nothing.
            errors.AddRange(ValidateTriggerOut(capab));

            // The estimated minimum duration is computed a second time for the message, so
            // GetMinimumEstimatedMeasurementDuration should return the same value on both calls.
            if (UseTriggerOnDelay && TriggerDelayPeriod > GetMinimumEstimatedMeasurementDuration(capab))
            {
                errors.Add(new MethodError(string.Format(Resources.Ids.Error_Trigger_DelayPeriodExceedMeasurementTime, GetMinimumEstimatedMeasurementDuration(capab)),
                    enumTechniqueParameter.TriggerDelayPeriod, false));
            }

            // Technique support and hardware-sync support are checked last and independently, so
            // an unsupported technique does not hide other errors.
            if (!capab.SupportsMethod(this))
            {
                errors.Add(new MethodError(string.Format(Resources.Ids.Error_Method_TechniqueNotSupported, this), enumTechniqueParameter.None, true));
            }

            if (UseHWSync && !this.SupportsHWSync(capab))
            {
                errors.Add(new MethodError(String.Format(Resources.Ids.Error_Method_TechniqueNotSupportedDueHWsync, this), enumTechniqueParameter.None, true));
            }

            // A non-empty Overrides string adds an informational entry, with the final flag false,
            // even when nothing else is wrong.
            if (!string.IsNullOrEmpty(Overrides))
            {
                errors.Add(new MethodError(String.Format(Resources.Ids.Message_Method_HasOverrides), enumTechniqueParameter.None, false));
            }

            return errors;

        }

        /// <summary>
        /// Checks each enabled trigger's output value against the lines the device can drive.
        /// </summary>
        /// <summary>
        /// The electrode area used in corrosion analysis cannot be negative (0 means not set).
        /// </summary>
        private IEnumerable<MethodError> ValidateCellSizeAndElectrodeArea(DeviceCapabilities capab)
        {
            // Yields at most one error. A zero area passes; only negative values fail, and only
            // for methods that support corrosion.
            if (SupportsCorrosion && Area < 0)
                yield return new MethodError("The electrode area cannot be negative.", enumTechniqueParameter.None, true);
        }

        IReadOnlyList<MethodError> ValidateTriggerOut(DeviceCapabilities cap)
        {
            // Returns a new list each call. The early return gives an empty list for devices that
            // are not MethodScript devices.
            List<MethodError> errors = new List<MethodError>();

            if (!(cap is MethodScriptDeviceCapabilities mscap))
            {
                return errors;
            }

            // A trigger value is valid when all of its set bits lie within the supported output
            // mask. For example, with mask 0b0011 and value 0b0101, value & mask is 0b0001, which
            // differs from the value, so an error is added.
            if (UseTriggerOnEquil && (TriggerValueOnEquil & (Int64)mscap.SupportedDigitalOutputLineMask) !=
                TriggerValueOnEquil)
            {
                errors.Add(
                    new MethodError(Resources.Ids.Error_Trigger_ValueNotInDeviceDomain, enumTechniqueParameter.None,
                        true));
            }

            // The same subset test is repeated for the start, finish and delay triggers. Each
            // trigger is checked only when enabled and can add its own identical error.
            if (UseTriggerOnStart && (TriggerValueOnStart & (Int64)mscap.SupportedDigitalOutputLineMask) !=
                TriggerValueOnStart)
            {
                errors.Add(
                    new MethodError(Resources.Ids.Error_Trigger_ValueNotInDeviceDomain, enumTechniqueParameter.None,
                        true));
            }

            if (UseTriggerOnFinish && (TriggerValueOnFinish & (Int64)mscap.SupportedDigitalOutputLineMask) !=
                TriggerValueOnFinish)
            {
                errors.Add(
                    new MethodError(Resources.Ids.Error_Trigger_ValueNotInDeviceDomain, enumTechniqueParameter.None,
                        true));
            }

            if (UseTriggerOnDelay && (TriggerValueOnDelay & (Int64)mscap.SupportedDigitalOutputLineMask) !=
                TriggerValueOnDelay)
            {
                errors.Add(
                    new MethodError(Resources.Ids.Error_Trigger_ValueNotInDeviceDomain, enumTechniqueParameter.None,
                        true));
            }

            return errors;
        }

        #endregion validation

    }
}
