using System;

namespace CalnoRen.Calibration
{
    /// <summary>
    /// The EIS calibration block of an instrument's system EEPROM, kept in the settings' EEPROM
    /// data: read values are copied into it, and it is written back as a whole.
    /// </summary>
    internal class EISCalibrationEEPROMStructure
    {
        private readonly byte[] data;

        public EISCalibrationEEPROMStructure(byte[] eepromData)
        {
            data = eepromData ?? throw new ArgumentNullException(nameof(eepromData));
        }

        /// <summary>Takes the bytes read from the EEPROM (at most the block's length).</summary>
        public void ReadValues(byte[] values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            Array.Copy(values, data, Math.Min(values.Length, data.Length));
        }

        /// <summary>The bytes of the block, to write to the EEPROM.</summary>
        public byte[] GetBytes()
        {
            return (byte[])data.Clone();
        }
    }
}
