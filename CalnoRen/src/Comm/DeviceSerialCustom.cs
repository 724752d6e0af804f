using System;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Custom device for testing
    /// </summary>
    public class DeviceSerialCustom : DeviceSerial
    {
        string serial;
        /// <summary>
        /// Creates new custom device
        /// </summary>
        public DeviceSerialCustom(string serialStr)
        {
            this.serial = serialStr;
        }

        /// <summary>
        /// Returns the batchLetter.
        /// </summary>
        public override string BatchLetter
        {
            // Throws on every read, so callers must not rely on a batch letter from this test
            // device.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Returns a string that represents the instrument name.
        /// </summary>
        public override string ToString()
        {
            // The stored text is returned unchanged as the instrument name.
            return this.serial;
        }

        /// <summary>
        /// Returns a value indicating true if the device contains valid serial number
        /// </summary>
        public override bool ContainsValidSerial()
        {
            // Any serial text counts as valid, including empty text, so no input is rejected.
            return true;
        }
    }
}
