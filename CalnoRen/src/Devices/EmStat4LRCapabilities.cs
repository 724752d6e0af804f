using System.Collections.Generic;

namespace CalnoRen.Devices
{
    /// <summary>
    /// EmStat4LRCapabilities
    /// </summary>
    public class EmStat4LRCapabilities : EmStat4CommonCapabilities
    {
        /// <summary>
        /// Supported ranges from the datasheet of the device
        /// </summary>
        private List<CurrentRange> supportedRanges = CurrentRange.GetRanges(new CurrentRanges[]
        {
            CurrentRanges.cr1nA,
            CurrentRanges.cr10nA,
            CurrentRanges.cr100nA,
            CurrentRanges.cr1uA,
            CurrentRanges.cr10uA,
            CurrentRanges.cr100uA,
            CurrentRanges.cr1mA,
            CurrentRanges.cr10mA
        });
        /// <summary>
        /// Supported applied current ranges of the device.
        /// </summary>
        private List<CurrentRange> supportedAppliedRanges = CurrentRange.GetRanges(new CurrentRanges[]
        {
            CurrentRanges.cr10nA,
            CurrentRanges.cr1uA,
            CurrentRanges.cr100uA,
            CurrentRanges.cr10mA
        });
        /// <summary>
        /// Minimun potential of the device
        /// </summary>
        public override float MinPotential
        {
            // MinPotential and MaxPotential are symmetric at ±3, half the ±6 limits of the HR
            // model.
            get { return -3f; }
        }
        /// <summary>
        /// Maximum potential of the device
        /// </summary>
        public override float MaxPotential
        {
            get
            {
                return 3f;
            }
        }

        /// <summary>
        /// This single instance is built once and shared by DACPotential and DACCurrent.
        /// </summary>
        private readonly AnalogComponent dacPotential = new AnalogComponent(16, 6.5585985f, -3f, 1f, true);

        /// <summary>
        /// Returns the analog DAC resoltion for Potential and requested/expected Potential
        /// </summary>
        public override AnalogComponent DACPotential
        {
            get
            {                
                return dacPotential;
            }
        }
        /// <summary>
        /// Returns the analog DAC resoltion for current and requested/expected Current
        /// </summary>
        public override AnalogComponent DACCurrent
        {
            get
            {                
                // Current reuses the potential DAC, so both properties return the same
                // AnalogComponent instance.
                return DACPotential;
            }
        }
        /// <summary>
        /// For a given potential range, calculates the input range for a given cell voltage
        /// </summary>
        /// <returns>Input-range</returns>
        public override double RangeToInputRange(PotentialRange pr)
        {
            // The constant is about 2.1, half the HR constant, in line with the ±3 potential
            // limits here. A PotentialRange whose Factor is 1 gives an input range of about 2.1.
            const double factor = 2.0999999999999996; // maximum cell-voltage potential

            return factor * pr.Factor;
        }
        /// <summary>
        /// Ranges supported by the device from datasheet
        /// </summary>
        public override List<CurrentRange> SupportedRanges
        {
            get
            {                
                // The stored list is returned, not a copy, so callers that change it change this
                // device's ranges.
                return supportedRanges;
            }
            protected set
            {
                // Subclasses can replace the list. A null value is stored as is, and the getter
                // then returns null.
                supportedRanges = value;
            }
        }
        /// <summary>
        /// Ranges to be applied when performing a measurement
        /// </summary>
        public override List<CurrentRange> SupportedAppliedRanges
        {
            get
            {                
                // Applied ranges are a subset of SupportedRanges, taking every other decade from
                // 10nA to 10mA. Ranges outside this list are not applied during a measurement.
                return supportedAppliedRanges;
            }
            protected set
            {
                supportedAppliedRanges = value;
            }
        }
        /// <summary>
        /// DeviceType
        /// </summary>
        public override Comm.enumDeviceType DeviceType
        {
            get { return Comm.enumDeviceType.EmStat4LR; }
        }
    }
}
