namespace CalnoRen.Devices
{
    /// <summary>
    /// Capabilities class for CalnoRen EmStat4 Bootloader PicoStat.
    /// </summary>
    public class EmStat4BLCapabilities : EmStat4CommonCapabilities
    {
        /// <summary>
        /// The potential window is symmetric around zero, from -1.1 V to +1.1 V, and is fixed for
        /// this device type.
        /// </summary>
        private readonly float fMinPotential = -1.1f;
        private readonly float fMaxPotential = +1.1f;

        /// <summary>
        /// The potential DAC is described with the arguments 16 and 2.0f. The current DAC uses the
        /// default AnalogComponent.
        /// </summary>
        private readonly AnalogComponent dacPotential = new AnalogComponent(16, 2.0f);
        private readonly AnalogComponent dacCurrent = new AnalogComponent();

        /// <summary>
        /// The minimum potential that can be applied in V.
        /// </summary>
        public override float MinPotential
        {
            get { return fMinPotential; }
        }

        /// <summary>
        /// The maximum potential that can be applied in V.
        /// </summary>
        public override float MaxPotential
        {
            get { return fMaxPotential; }
        }

        /// <summary>
        /// Readonly property to get the DeviceFamily for the device. 
        /// </summary>
        public override Comm.enumDeviceType DeviceType
        {
            get { return Comm.enumDeviceType.EmStat4Bootloader; }
        }

        /// <summary>
        /// Specification of the DAC that is used to apply potential.
        /// </summary>
        public override AnalogComponent DACPotential
        {
            // Returns the same instance on every call, so changes to it are seen by all callers of
            // this capabilities object.
            get { return dacPotential; }
        }

        /// <summary>
        /// Specification of the DAC that is used to control electron flow from working to counter electrode. 
        /// </summary>
        public override AnalogComponent DACCurrent
        {
            get { return dacCurrent; }
        }
    }
}
