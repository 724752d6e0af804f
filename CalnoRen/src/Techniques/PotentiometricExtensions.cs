/*
 * Extension methods for potentiometric techniques choose an applied current range and check
 * bandwidth against device capabilities. DetermineOptimalAppliedCurrentRange keeps the starting
 * range when the device supports it. Otherwise it rescales every applied current into each
 * supported range, in ascending Factor order, and takes the first range that keeps them all within
 * the device's current limits. ValidateAppliedRangeBandwidth compares the technique's bandwidth
 * with the device's input and output limits and returns at most one warning.
 */
using CalnoRen.Devices;
using System;
using System.Collections.Generic;



using System.Linq;

namespace CalnoRen.Techniques
{
    public static class PotentiometricExtensions
    {
        public static CurrentRange DetermineOptimalAppliedCurrentRange(this IPotentiometric potentiometric, IList<float> appliedCurrents, DeviceCapabilities capabilities)
        {
            // When an original range is stored, it is used as the starting range instead of
            // AppliedCurrentRange.
            CurrentRange currentRange = potentiometric.OriginalAppliedCurrentRange.HasValue ? new CurrentRange(potentiometric.OriginalAppliedCurrentRange.Value) : potentiometric.AppliedCurrentRange;
            // Returns early if the starting range is among the supported ranges; a null
            // SupportedAppliedRanges makes both tests false.
            if (potentiometric.OriginalAppliedCurrentRange is null && capabilities.SupportedAppliedRanges?.Any(a => a == potentiometric.AppliedCurrentRange) == true
                || (potentiometric.OriginalAppliedCurrentRange.HasValue && capabilities.SupportedAppliedRanges?.Any(a => a == currentRange) == true))
            {
                return currentRange;
            }

            // With no supported ranges this is empty, so the search below finds nothing and the
            // fallback applies.
            CurrentRange[] ranges = capabilities.SupportedAppliedRanges?.OrderBy(a => a.Factor).ToArray() ?? new CurrentRange[0];

            // On CalnoRen4 devices with CRbyte 7 the usable span is halved, so both limits are
            // halved before currents are tested.
            float upper_limit = capabilities is CalnoRen4Capabilities && potentiometric.AppliedCurrentRange.CRbyte == 7 ? capabilities.MaxCurrent / 2 : capabilities.MaxCurrent;
            float lower_limit = capabilities is CalnoRen4Capabilities && potentiometric.AppliedCurrentRange.CRbyte == 7 ? capabilities.MinCurrent / 2 : capabilities.MinCurrent;

            //use log10 so division is done using subtraction (faster)
            double log10_appliedCurrentRange_factor = Math.Log10(currentRange.Factor);

            //Find the lowest range where all values fit between maximum and minimum of range. (capabilities.SupportedAppliedRanges is sorted by Factor)
            CurrentRange suitableRange = ranges.FirstOrDefault(r =>
            {
                // x is currentRange.Factor divided by r.Factor; for example, factors 1000 and 10
                // give 10^(3-1) = 100, so each current is multiplied by 100 when expressed in
                // range r.
                float x = (float)Math.Pow(10, log10_appliedCurrentRange_factor - Math.Log10(r.Factor));

                // All is true for an empty list of currents, so in that case the lowest-factor
                // range is chosen.
                return appliedCurrents.All(a =>
                {
                    float val = a * x;
                    return val <= upper_limit && val >= lower_limit;
                });
            }) ?? ranges.LastOrDefault() ?? new CurrentRange(CurrentRanges.cr1uA);

            // If no range fits, this holds the highest-factor supported range, or cr1uA when none
            // are supported.
            return suitableRange;
        }

        public static List<MethodError> ValidateAppliedRangeBandwidth(this IPotentiometric potentiometric, DeviceCapabilities capabilities)
        {
            List<MethodError> appliedRangeErrors = new List<MethodError>();
            float maxOutputBandwidth;
            float maxInputBandwidth;

            // For CalnoRen4, the output limit is looked up by the applied range and the input
            // limit by the largest supported range.
            if (capabilities is CalnoRen4Capabilities)
            {
                maxOutputBandwidth = capabilities.CurrentRangeTable[potentiometric.AppliedCurrentRange.Range];
                maxInputBandwidth = capabilities.CurrentRangeTable[capabilities.SupportedAppliedRanges.Max().Range];
            }
            else if (capabilities is MethodScriptDeviceCapabilities msCapabilities)
            {
                maxOutputBandwidth = msCapabilities.GetOutputBandwidth(potentiometric.AppliedCurrentRange);
                maxInputBandwidth = msCapabilities.MaxInputBandwidth.Item1;
            }
            else
            {
                // Other device types get no bandwidth errors.
                return new List<MethodError>();
            }

            float ns = potentiometric.GetBandwidth(capabilities);
            // The input limit is tested first, so a bandwidth above both limits yields only the
            // not-supported warning.
            if (ns > maxInputBandwidth)
            {
                appliedRangeErrors.Add(new MethodError("mslocale.warning_bandwidth_not_supported_by_device", enumTechniqueParameter.None, false));
            }
            else if (ns > maxOutputBandwidth)
            {
                appliedRangeErrors.Add(new MethodError("mslocale.selected_bandwidth_too_high", enumTechniqueParameter.None, false));
            }

            return appliedRangeErrors;
        }
    }

}
