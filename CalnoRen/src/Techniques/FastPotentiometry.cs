/*
 * Defines the fast potentiometric technique as a variant of FastAmperometry that adds one flag to
 * the encoded method, fixes OCP mode at zero and disallows device storage.
 */
namespace CalnoRen.Techniques
{
    using CalnoRen.Data;
    using CalnoRen.Devices;

    public class FastPotentiometry : FastAmperometry, IFastMeasurement
    {
        public const string Name = "Fast Potentiometry";
        public const string ShortName = "FPOT";
        public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities)
        {
            return false;
        }

        public override int OCPmode
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public override string ToString()
        {
            return StringTable.Get(-932556194);
        }

        public override string ToShortString()
        {
            return StringTable.Get(-932556217);
        }

        // Methods
        protected override void ToHex0(EncodedMethodV0 m)
        {
            // The flag is set before the base class writes its own fields.
            m.SetBool(64, -1);
            base.ToHex0(m);
        }

        /// <summary>
        /// True when the interval is below the device's minimum online interval, for example 0.001
        /// against 0.01. An equal interval does not count as fast.
        /// </summary>
        public bool IsFastMeasurement(DeviceCapabilities capab)
        {
            return (base.IntervalTimeF < capab.MinOnlineIntervalTime);
        }
    }
}
