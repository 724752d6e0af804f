namespace CalnoRen.Devices
{
    public enum DeviceProtocol
    {
        /// <summary>
        /// Unknown is 0, so it is the default when the protocol was not detected.
        /// </summary>
        Unknown = 0,
        CalnoRen = 1,
        SAMBA = 2,
        HVGA = 3,
        ADUCUPLOAD = 4,
    }
}
