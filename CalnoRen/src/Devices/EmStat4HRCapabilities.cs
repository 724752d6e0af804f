using System.Collections.Generic;

namespace CalnoRen.Devices
{
    /// <summary>
    /// EmStat4HRCapabilities
    /// </summary>
    public class EmStat4HRCapabilities : EmStat4CommonCapabilities
    {
        /// <summary>
        /// Supported ranges from the datasheet of the device
        /// </summary>
        private List<CurrentRange> supportedRanges = CurrentRange.GetRanges(new CurrentRanges[]
        {
            CurrentRanges.cr100nA,
            CurrentRanges.cr1uA,
            CurrentRanges.cr10uA,
            CurrentRanges.cr100uA,
            CurrentRanges.cr1mA,
            CurrentRanges.cr10mA,
            CurrentRanges.cr100mA
        });
        /// <summary>
        /// Supported applied current ranges of the device.
        /// </summary>
        private List<CurrentRange> supportedAppliedRanges = CurrentRange.GetRanges(new CurrentRanges[]
        {
            CurrentRanges.cr1uA,
            CurrentRanges.cr100uA,
            CurrentRanges.cr10mA,
            CurrentRanges.cr100mA
        });
        /// <summary>
        /// Minimun potential of the device
        /// </summary>
        public override float MinPotential
        {
            // MinPotential and MaxPotential are symmetric at ±6, twice the ±3 limits of the LR
            // model.
            get { return -6f; }
        }
        /// <summary>
        /// Maximum potential of the device
        /// </summary>
        public override float MaxPotential
        {
            get
            {
                return 6f;
            }
        }

        /// <summary>
        /// This single instance is built once and shared by DACPotential and DACCurrent.
        /// </summary>
        private readonly AnalogComponent dacPotential = new AnalogComponent(16, 12.024097f, -6f, 1f, true);

        /// <summary>
        /// Returns the analog DAC resolution for Potential and requested/expected Potential
        /// </summary>
        public override AnalogComponent DACPotential
        {
            get
            {                
                return dacPotential;
            }
        }
        /// <summary>
        /// Returns the analog DAC resolution for current and requested/expected Current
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
            // The constant is about 4.2, not exactly 4.2. A PotentialRange whose Factor is 1 gives
            // an input range of about 4.2, and a Factor of 0.5 gives about 2.1.
            const double factor = 4.199999999999999; // maximum cell-voltage potential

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
                // Applied ranges are a subset of SupportedRanges. They skip every other decade
                // from 1uA upwards and leave out 100nA, so a measurement cannot apply a range
                // outside this list.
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
            get { return Comm.enumDeviceType.EmStat4HR; }
        }
    }
}
