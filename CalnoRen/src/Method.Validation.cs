using System;
using System.Linq;
using System.Collections.Generic;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System.ComponentModel;

namespace CalnoRen
{
    /// <summary>
    /// Method base class, standard physical quantities
    /// </summary>
    public abstract partial class Method : INotifyPropertyChanged
    {
        /// <summary>
        /// Return the a boolean whether or not the method has any validation errors
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public bool HasValidationErrors(DeviceCapabilities c)
        {
            var errors = Validate(c);
            int fatalCount = errors.Where(a => a.IsFatal).Count();
            return fatalCount > 0;
        }

        /// <summary>
        /// Return a string of validation messages
        /// </summary>
        /// <param name="c">The device</param>
        /// <param name="isVersusOCPStep">Set to true when the validation is used to check the voltage steps for preceded OCP steps versus the OCP step</param>
        /// <returns></returns>
        public string ValidationErrors(DeviceCapabilities c, bool isVersusOCPStep = false)
        {
            // Only fatal errors are numbered, for example "1. msg" and "2. msg", each ending in a
            // newline. With none, the result is empty.
            var errors = CollectValidationErrors(c, isVersusOCPStep);
            string errorstring = string.Empty;
            var num = 1;
            foreach (var e in errors)
            {
                if (e.IsFatal)
                    errorstring += string.Format("{0}. {1}", num++, e.Message + Environment.NewLine);
            }
            return errorstring;
        }

        /// <summary>
        /// Validates this method (and all subsequent methods) for a given device
        /// </summary>
        /// <param name="capab"></param>
        /// <returns></returns>
        public virtual List<MethodError> Validate(DeviceCapabilities capab)
        {
            return CollectValidationErrors(capab);
        }

        /// <summary>
        /// Applies the device's ranges and modes to this method only for the duration of
        /// validation. The finally block puts back the snapshot taken below, even if a check
        /// throws.
        /// </summary>
        private List<MethodError> CollectValidationErrors(DeviceCapabilities capab, bool isVersusOCPStep = false)
        {
            List<MethodError> errorlist = new List<MethodError>();

            // Snapshot of the state that is overwritten below. These values are restored in the
            // finally block.
            var _SupportedCRs = Ranging.SupportedCurrentRanges;
            var _SupportedPRs = RangingPotential.SupportedPotentialRanges;
            var _SupportedCRsBipot = BipotRanging.SupportedCurrentRanges;
            var _applcr = (this as IPotentiometric)?.AppliedCurrentRange;
            var _pgStatMode = capab.ActiveSignalTrainConfiguration;

            try
            {
                // This must run before the next assignment, which reads PGStatMode.
                DeterminePGStatMode(capab, isVersusOCPStep);

                //if emstat pico, keep track of method specified smu mode:
                capab.ActiveSignalTrainConfiguration = capab is EmStatPicoCapabilities ? PGStatMode : capab.ActiveSignalTrainConfiguration;

                //set ranges from device capabilities
                Ranging.SupportedCurrentRanges = capab.SupportedRanges;
                RangingPotential.SupportedPotentialRanges = capab.SupportedPotentialRanges;

                //if device capabilities doesn't support an independent bipot we use the same range as vs WE
                var deviceCaps = capab as MethodScriptDeviceCapabilities;
                // Without bipot autoranging, the bipot minimum and maximum are pinned to its start
                // range. The finally block does not restore these limits.
                if (!(deviceCaps?.SupportsBipotAutoranging ?? false))
                {
                    BipotRanging.SetMaximumRange(BipotRanging.StartCurrentRange);
                    BipotRanging.SetMaximumLog(BipotRanging.GetStartLog());

                    BipotRanging.SetMinimumRange(BipotRanging.StartCurrentRange);
                    BipotRanging.SetMinimumLog(BipotRanging.GetStartLog());
                }
                BipotRanging.SupportedCurrentRanges = capab.SupportedBipotRanges;

                if (this is IPotentiometric m)
                {                    
                    // This may move the applied current range to one the device supports. A
                    // difference from the original range is reported below as a note, not as a
                    // fatal error.
                    m.SetCompatibleAppliedRangeSilent(capab);

                    //does this method support applied potential vs current ranges 
                    if (m.OriginalAppliedCurrentRange != null && m.AppliedCurrentRange != null
                        && m.AppliedCurrentRange.CRbyte != (CurrentRange.GetCRByte(m.OriginalAppliedCurrentRange.Value)))
                    {
                        // Open circuit potentiometry reports the range change only when both the
                        // device mask for this method and the method's own mask include
                        // CurrentExtraWE. Other methods always report it.
                        if (this is OpenCircuitPotentiometry && ((capab.GetExtraValueMasks()[GetMethodID()] & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
                            && ((ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE))
                        {
                            errorlist.Add(new MethodError("Current range " 
                                + CurrentRange.GetCRString(m.OriginalAppliedCurrentRange.Value) 
                                + " not supported by Applied Potential parameter. Change to next option: " 
                                +  m.AppliedCurrentRange.Description + ".", enumTechniqueParameter.None, false));
                        }
                        else if (!(this is OpenCircuitPotentiometry))
                        {
                            errorlist.Add(new MethodError("Current range "
                                + CurrentRange.GetCRString(m.OriginalAppliedCurrentRange.Value) 
                                + " not supported by Applied Potential parameter. Change to next option: " 
                                + m.AppliedCurrentRange.Description + ".", enumTechniqueParameter.None, false));
                        }
                    }
                }

                // This runs while the device ranges are still applied.
                errorlist.AddRange(Validate(capab, isVersusOCPStep));
            }
            finally
            {
                // Only the EmStat Pico configuration is put back, mirroring the earlier
                // assignment.
                capab.ActiveSignalTrainConfiguration = capab is EmStatPicoCapabilities ? _pgStatMode : capab.ActiveSignalTrainConfiguration;
                this.Ranging.SupportedCurrentRanges = _SupportedCRs;
                this.RangingPotential.SupportedPotentialRanges = _SupportedPRs;
                BipotRanging.SupportedCurrentRanges = _SupportedCRsBipot;

                if (this is IPotentiometric m)
                {
                    // This restores the applied range captured before
                    // SetCompatibleAppliedRangeSilent ran. The captured value may be null.
                    m.SetAppliedCurrentRangeSilent(_applcr);
                }
            }

            return errorlist;
        }

        /// <summary>
        /// Validates method for a for a given device when using the potential from another technique (OCP step) as the initial of final potential
        /// </summary>
        /// <param name="capab"></param>
        /// <returns></returns>
        public List<MethodError> ValidateVsOCPStep(DeviceCapabilities capab)
        {
            // This skips any override of Validate and checks against the OCP step.
            var errors = CollectValidationErrors(capab, true);
            return errors;
        }
    }
}
