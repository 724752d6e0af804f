/*
 * Loads, stores and applies linear gain and offset calibration for the bipotentiostat's DAC
 * (potential) and ADC (current) paths. The factories create an instance with defaults and then
 * fill it through ReadValues or its async twin. Both pick the store by device type: CalnoRen3 uses
 * four 16-bit EEPROM words, and every other type goes to the settings path. Each word holds a
 * fixed-point number, scaled by 10000 and shifted by 0x8000. A decoded value outside its bound is
 * ignored, so the field keeps its current value. WriteValues encodes the calibration back the same
 * way.
 */
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System;
using System.Threading.Tasks;

namespace CalnoRen.Calibration
{
    public class CalnoRenBiPotCalibration
    {
        /// <summary>
        /// This DAC pair corrects potential through GetCorrectedPSBiPotPotential; the defaults 1
        /// and 0 leave the value unchanged.
        /// </summary>
        public float DACFactor = 1f;
        public float DACOffset = 0f;

        /// <summary>
        /// This ADC pair corrects current; the default offset of 0.016 is subtracted even when
        /// nothing is read from EEPROM.
        /// </summary>
        public float ADCFactor = 1f;
        public float ADCOffset = 0.016f;

        public CalnoRenBiPotCalibration() { }

        /// <summary>
        /// Blocking factory; the async factory below runs the same steps with awaited reads.
        /// </summary>
        public static CalnoRenBiPotCalibration GetCalnoRenBiPotCalibration(ClientConnection clientConnection)
        {
            CalnoRenBiPotCalibration calibration = new CalnoRenBiPotCalibration();
            calibration.ReadValues(clientConnection);
            return calibration;
        }

        public static async Task<CalnoRenBiPotCalibration> GetCalnoRenBiPotCalibrationAsync(ClientConnection clientConnection)
        {
            CalnoRenBiPotCalibration calibration = new CalnoRenBiPotCalibration();
            await calibration.ReadValuesAsync(clientConnection);
            return calibration;
        }

        public void ReadValues(ClientConnection conn)
        {
            // Only CalnoRen3 devices hold these factors in EEPROM; other types go through the
            // settings path.
            if (conn.DeviceType != enumDeviceType.CalnoRen3)
            {
                this.ReadValuesFromSettings();
            }
            else
            {
                ReadValuesFromConnection(conn);
            }
        }

        public async Task ReadValuesAsync(ClientConnection conn)
        {
            if (conn.DeviceType != enumDeviceType.CalnoRen3)
            {
                this.ReadValuesFromSettings();
            }
            else
            {
                await ReadValuesFromConnectionAsync(conn);
            }
        }

        /// <summary>
        /// A decoded word is kept only within its bound: factor magnitude below 1.5 and offset
        /// magnitude below 1.0. For example, a word of 0xFFFF decodes to 3.2767 and is rejected.
        /// </summary>
        private void ReadValuesFromConnection(ClientConnection conn)
        {
            float factor  = GetRealValue(conn.ReadPS3EEPROM(82));
            if (Math.Abs(factor)< 1.5f) DACFactor = factor;
            float offset = GetRealValue(conn.ReadPS3EEPROM(83));
            if (Math.Abs(offset) < 1.0f) DACOffset = offset;

            factor = GetRealValue(conn.ReadPS3EEPROM((int)CalnoRen3Capabilities.EEPROM.BiPotFactorADC));
            if (Math.Abs(factor) < 1.5f) ADCFactor = factor;
            offset = GetRealValue(conn.ReadPS3EEPROM(81));
            if (Math.Abs(offset) < 1.0f) ADCOffset = offset;
        }

        /// <summary>
        /// Uses the same addresses, order and bounds as the blocking version, and each read
        /// finishes before the next starts.
        /// </summary>
        private async Task ReadValuesFromConnectionAsync(ClientConnection conn)
        {
            float factor = GetRealValue( await conn.ReadPS3EEPROMAsync(82));
            if (Math.Abs(factor) < 1.5f) DACFactor = factor;
            float offset = GetRealValue( await conn.ReadPS3EEPROMAsync(83));
            if (Math.Abs(offset) < 1.0f) DACOffset = offset;

            factor = GetRealValue(await conn.ReadPS3EEPROMAsync((int)CalnoRen3Capabilities.EEPROM.BiPotFactorADC));
            if (Math.Abs(factor) < 1.5f) ADCFactor = factor;
            offset = GetRealValue(await conn.ReadPS3EEPROMAsync(81));
            if (Math.Abs(offset) < 1.0f) ADCOffset = offset;
        }

        public void ReadValuesFromSettings()
        {
        }

        /// <summary>
        /// With the defaults, a reading of 1.0 becomes 1.0 * 1 - 0.016 = 0.984.
        /// </summary>
        public double GetCorrectedPSBiPotCurrent(double value)
        {
            return (value * ADCFactor - ADCOffset);
        }

        public float GetCorrectedPSBiPotPotential(float value)
        {
            return value * DACFactor - DACOffset;
        }

        /// <summary>
        /// Dispatches on device type the same way as ReadValues, so written values go to the store
        /// they are read back from.
        /// </summary>
        public void WriteValues(ClientConnection conn)
        {
            if (conn.DeviceType != enumDeviceType.CalnoRen3)
            {
                this.WriteValuesToSettings();
            }
            else
            {
                this.WriteValuesToConnection(conn);
            }
        }

        public async Task WriteValuesAsync(ClientConnection conn)
        {
            if (conn.DeviceType != enumDeviceType.CalnoRen3)
            {
                this.WriteValuesToSettings();
            }
            else
            {
                await this.WriteValuesToConnectionAsync(conn);
            }
        }

        /// <summary>
        /// The values come from conn.Capabilities.BiPotCalibration, not from this instance's
        /// fields, so that object must hold the new calibration before the call. The addresses
        /// mirror the read side.
        /// </summary>
        private void WriteValuesToConnection(ClientConnection conn)
        {
            conn.WriteToPS3EEPROM(81, GetEEPROMValue(conn.Capabilities.BiPotCalibration.ADCOffset));
            conn.WriteToPS3EEPROM((int)CalnoRen3Capabilities.EEPROM.BiPotFactorADC, GetEEPROMValue(conn.Capabilities.BiPotCalibration.ADCFactor));
            conn.WriteToPS3EEPROM(83, GetEEPROMValue(conn.Capabilities.BiPotCalibration.DACOffset));
            conn.WriteToPS3EEPROM(82, GetEEPROMValue(conn.Capabilities.BiPotCalibration.DACFactor));
        }

        private async Task WriteValuesToConnectionAsync(ClientConnection conn)
        {
            await conn.WriteToPS3EEPROMAsync(81, GetEEPROMValue(conn.Capabilities.BiPotCalibration.ADCOffset));
            await conn.WriteToPS3EEPROMAsync((int)CalnoRen3Capabilities.EEPROM.BiPotFactorADC, GetEEPROMValue(conn.Capabilities.BiPotCalibration.ADCFactor));
            await conn.WriteToPS3EEPROMAsync(83, GetEEPROMValue(conn.Capabilities.BiPotCalibration.DACOffset));
            await conn.WriteToPS3EEPROMAsync(82, GetEEPROMValue(conn.Capabilities.BiPotCalibration.DACFactor));
        }

        private void WriteValuesToSettings()
        {
        }

        /// <summary>
        /// Encodes a value as a fixed-point word: 0.016 * 10000 = 160, and 160 + 32768 = 32928. The
        /// int cast truncates toward zero, so digits past the fourth decimal are lost.
        /// </summary>
        private ushort GetEEPROMValue(float value)
        {
            //for easy conversion to and from stored EEPROM values
            int rawValue = (int)(value * (float)10000);
            rawValue += (int)0x8000L;
            ushort valueToWrite;
            // Values outside -3.2768 to 3.2767 are clamped to the ends of the ushort range instead
            // of wrapping.
            if (rawValue < 0)
                valueToWrite = (ushort)0x0000;
            else if (rawValue > 65535)
                valueToWrite = (ushort)0xFFFF;
            else
            valueToWrite = (ushort)rawValue;
            
            return valueToWrite;
        }

        /// <summary>
        /// This is the inverse of GetEEPROMValue: 32928 - 32768 = 160, and 160 / 10000 = 0.016.
        /// </summary>
        private float GetRealValue(ushort rawValue)
        {
            int centered = rawValue - (int)0x8000L;
            float fvalue = centered / (float)10000;
            return fvalue;
        }
    }
}
