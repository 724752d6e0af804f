/*
 * Holds the EIS calibration of the instrument as three values: an AC-coupling flag and two signed
 * PGA offset corrections. These move between this object and three PS3 EEPROM words over the
 * client connection. Blocking and awaited variants use the same addresses in the same order.
 * Measured EIS data plays no part, since parsing a calibration step always fails and measured
 * impedances pass through unchanged.
 */
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen.Calibration
{
    /// <summary>
    /// EIS calibration of the CalnoRen3: whether AC coupling is calibrated, and the PGA offset
    /// corrections (raw counts) for AC- and DC-coupled measuring. The values live in the
    /// instrument's PS3 EEPROM (addresses in <see cref="CalnoRen3Capabilities.EEPROM"/>).
    /// </summary>
    public class EISCalibrationPS3 : EISCalibration
    {
        /// <summary>
        /// The settings are handed to the base, and GetDefaultValues passes its Settings on to a
        /// fresh instance.
        /// </summary>
        public EISCalibrationPS3(EISSettings eisSettings) : base(eisSettings)
        {
        }

        public bool AcCoupledIsEnabled { get; set; }

        public int PGAoffsetCorrectionAcCoupled { get; set; }

        public int PGAoffsetCorrectionDcCoupled { get; set; }

        public override void ReadValuesFromEEPROM(ClientConnection clientConnection)
        {
            // Only a stored word of exactly 1 enables AC coupling; 0 or any other value reads as
            // disabled.
            AcCoupledIsEnabled = clientConnection.ReadPS3EEPROM((int)CalnoRen3Capabilities.EEPROM.EISAcCoupledEnabled) == 1;
            // The short cast reads the word as signed, so a stored 0xFFFE becomes -2. The write
            // methods store -2 as 0xFFFE, so values within the short range round-trip.
            PGAoffsetCorrectionAcCoupled = (short)clientConnection.ReadPS3EEPROM((int)CalnoRen3Capabilities.EEPROM.EISPGAOffsetAcCoupled);
            PGAoffsetCorrectionDcCoupled = (short)clientConnection.ReadPS3EEPROM((int)CalnoRen3Capabilities.EEPROM.EISPGAOffsetDcCoupled);
        }

        public override async Task ReadValuesFromEEPROMAsync(ClientConnection clientConnection)
        {
            // Each read is awaited before the next starts, so the three requests never overlap on
            // the connection.
            AcCoupledIsEnabled = await clientConnection.ReadPS3EEPROMAsync((int)CalnoRen3Capabilities.EEPROM.EISAcCoupledEnabled) == 1;
            PGAoffsetCorrectionAcCoupled = (short)await clientConnection.ReadPS3EEPROMAsync((int)CalnoRen3Capabilities.EEPROM.EISPGAOffsetAcCoupled);
            PGAoffsetCorrectionDcCoupled = (short)await clientConnection.ReadPS3EEPROMAsync((int)CalnoRen3Capabilities.EEPROM.EISPGAOffsetDcCoupled);
        }

        public override void WriteAllValuesToEEPROM(ClientConnection clientConnection)
        {
            clientConnection.WriteToPS3EEPROM((int)CalnoRen3Capabilities.EEPROM.EISAcCoupledEnabled, (ushort)(AcCoupledIsEnabled ? 1 : 0));
            // Casting through short keeps the low 16 bits as two's complement, so -2 is written as
            // 65534. ValidateAllValues accepts only offsets from -32767 to 32767.
            clientConnection.WriteToPS3EEPROM((int)CalnoRen3Capabilities.EEPROM.EISPGAOffsetAcCoupled, (ushort)(short)PGAoffsetCorrectionAcCoupled);
            clientConnection.WriteToPS3EEPROM((int)CalnoRen3Capabilities.EEPROM.EISPGAOffsetDcCoupled, (ushort)(short)PGAoffsetCorrectionDcCoupled);
        }

        public override async Task WriteAllValuesToEEPROMAsync(ClientConnection clientConnection)
        {
            // Same addresses and order as WriteAllValuesToEEPROM, with each write awaited before
            // the next.
            await clientConnection.WriteToPS3EEPROMAsync((int)CalnoRen3Capabilities.EEPROM.EISAcCoupledEnabled, (ushort)(AcCoupledIsEnabled ? 1 : 0));
            await clientConnection.WriteToPS3EEPROMAsync((int)CalnoRen3Capabilities.EEPROM.EISPGAOffsetAcCoupled, (ushort)(short)PGAoffsetCorrectionAcCoupled);
            await clientConnection.WriteToPS3EEPROMAsync((int)CalnoRen3Capabilities.EEPROM.EISPGAOffsetDcCoupled, (ushort)(short)PGAoffsetCorrectionDcCoupled);
        }

        /// <summary>
        /// For example, flag on with offsets -2 and 5 gives
        /// "AcCoupled=True;PGAoffsetAc=-2;PGAoffsetDc=5".
        /// </summary>
        public override string GetValuesAsString() =>
            "AcCoupled=" + AcCoupledIsEnabled + ";PGAoffsetAc=" + PGAoffsetCorrectionAcCoupled + ";PGAoffsetDc=" + PGAoffsetCorrectionDcCoupled;

        /// <summary>
        /// The fresh instance has AC coupling off and both offsets 0, with the same EIS settings.
        /// </summary>
        public override EISCalibration GetDefaultValues(DeviceCapabilities capabilities) => new EISCalibrationPS3(Settings);

        /// <summary>The offsets must fit the 16-bit PGA offset DAC.</summary>
        public override bool ValidateAllValues(ClientConnection clientConnection) =>
            System.Math.Abs(PGAoffsetCorrectionAcCoupled) < 32768 && System.Math.Abs(PGAoffsetCorrectionDcCoupled) < 32768;

        /// <summary>The CalnoRen3 takes no calibration steps from measured EIS data.</summary>
        public override bool ParseResult(EISData eisData, int calibrationStep, out double result, out string message)
        {
            // NaN together with the false return tells the caller that no step value was produced.
            result = double.NaN;
            message = "The CalnoRen3 EIS calibration is not made from measured data.";
            return false;
        }

        /// <summary>The corrections act on the PGA offset sent with the method; measured values are used as they are.</summary>
        public override void CorrectMeasuredValue(ImpedimetricIterationMethodBase method, int hwRevision, ref double Zre, ref double Zim, double URe, double UIm, double IRe, double IIm, ref double phase, ref double Z)
        {
        }
    }
}
