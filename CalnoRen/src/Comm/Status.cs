/*
 * Snapshot of one device status report: the potential, the currents on both working electrodes,
 * the auxiliary input, noise, the pretreatment phase and voltage levels. Helpers convert the aux
 * input and the WE2 current using the device capabilities.
 */
using System.Collections.Generic;

namespace CalnoRen.Comm
{
    public class Status
    {
        public enum EnumPretreatmentPhase
        {
            None = 0,
            Conditioning = 1,
            Depositing = 2,
            Equilibrating = 3,
        }

        /// <summary>
        /// This is the only field that can change after construction; all the others are readonly.
        /// </summary>
        public EnumPretreatmentPhase PretreatmentPhase = EnumPretreatmentPhase.None;

        public readonly Devices.DeviceCapabilities Capabilities;

        public readonly double Noise;

        public readonly Data.VoltageReading PotentialReading;
        public readonly Data.CurrentReading CurrentReading;
        public readonly Data.CurrentReading CurrentReadingWE2;
        public readonly int AuxInput;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly double auxInputAsVoltage;

        public readonly List<Data.GenericValue> VoltageLevels;

        /// <summary>
        /// auxInput defaults to NaN, which tells GetAuxInputAsVoltage to convert auxInputRaw
        /// instead of using a supplied voltage.
        /// </summary>
        public Status(Data.VoltageReading potentialReading, Data.CurrentReading currentReading, Data.CurrentReading currentReadingWE2, int auxInputRaw, double noise, EnumPretreatmentPhase pretPhase, Devices.DeviceCapabilities capabilities, List<Data.GenericValue> voltageLevels = null, double auxInput = double.NaN)
        {
            this.PotentialReading = potentialReading;
            this.CurrentReading = currentReading;
            this.CurrentReadingWE2 = currentReadingWE2;
            this.Noise = noise;
            this.PretreatmentPhase = pretPhase;

            this.AuxInput = auxInputRaw;
            this.auxInputAsVoltage = auxInput;

            this.Capabilities = capabilities;

            this.VoltageLevels = voltageLevels;
        }

        public override string ToString()
        {
            return string.Format("E = {0}, i = {1}", this.PotentialReading.Value, this.CurrentReading.Value);
        }

        public double GetAuxInputAsVoltage()
        {
            // NaN marks that no voltage was given, so the raw value goes through the auxiliary ADC
            // conversion; any other value is returned as is.
            if (double.IsNaN(this.auxInputAsVoltage))
                return this.Capabilities.ADCAuxiliary.FromRaw(this.AuxInput);
            else
                return this.auxInputAsVoltage;
        }

        public double GetCorrectedBiPotCurrent()
        {
            var bp = this.Capabilities.BiPotCalibration;
            // The WE2 current's value within its range goes to the bipotentiostat calibration, and
            // that call's result is returned.
            return bp.GetCorrectedPSBiPotCurrent(this.CurrentReadingWE2.ValueInRange);
        }
    }
}
