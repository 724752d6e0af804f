using CalnoRen.Data;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Buffers;
using System.Runtime;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Public Client for CalnoRen4 devices
    /// </summary>
    public partial class ClientConnectionPS4 : ClientConnection
    {
        /// <summary>
        /// Puts the device in a known state: potentiostatic mode, 1 uA current range, 1 V potential range,
        /// zero potential and current, and resets the bipotentiostat and outputs.
        /// </summary>
        public virtual async Task TryDetectEmStatADCAsync()
        {
            await this.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, false, CurrentRange.FromMicroamps(1), new PotentialRange(PotentialRanges.pr1V));
            await this.SetPotentialAsync(0);
            await this.SetCurrentAsync(0);

            // Bipotentiostat settings are only sent when the device reports one, since other
            // devices may not accept these commands.
            if (this.Capabilities.BiPotPresent)
            {
                await this.SetBiPotOffAsync();
                await this.SetBipotCRAsync(new CurrentRange(CurrentRanges.cr1uA));
                await this.SetBiPotPotentialAsync(0);
                await this.SetPSBiPotModeAsync(Method.EnumCalnoRenBipotMode.constant);
            }
            if (this.Capabilities.SupportsIRDropComp)
            {
                await this.SetDigitalOutputAsync(0);
                await this.SetExternalOutputAsync(0);
            }
        }

        /// <summary>
        /// Sends the device identification values and waits for the acknowledgement
        /// </summary>
        public virtual async Task SendDeviceInfoAsync(ushort major, byte minor, byte build, byte revision, byte patch, byte sequence)
        {
            await this.SendArrayAsync(string.Concat(new string[]
            {
                StringTable.Get(-932519016),
                major.ToString(StringTable.Get(-932516341)),
                minor.ToString(StringTable.Get(-932516872)),
                build.ToString(StringTable.Get(-932516872)),
                revision.ToString(StringTable.Get(-932516872)),
                patch.ToString(StringTable.Get(-932516872)),
                sequence.ToString(StringTable.Get(-932516872))
            }));
            // Blocks until the device answers with a line ending in 'y'.
            await this.GetLineSerializedAsync('y');
        }

        /// <summary>
        /// Control fan
        /// </summary>
        /// <param name="ontimeS">how many seconds the fan is on</param>
        public virtual async Task ExecFanControlAsync(float ontimeS)
        {
            // Seconds are scaled to milliseconds and truncated toward zero, e.g. 2.5 s gives 2500
            // ms and 0.0004 s gives 0 ms.
            uint timeoutMs = (uint)(ontimeS * 1000d);
            await this.ExecCommandAsync(CommandCode.cmdAux, timeoutMs);
        }

        /// <summary>
        /// Returns the serialnumber of the connected device. Returns 0 if not supported. Only supported on PS4
        /// </summary>
        /// <returns></returns>
        public virtual async Task<uint> GetSerialNumberAsync()
        {
            if (!this.Capabilities.SupportedCommands.Contains('f'))
            {
                return 0;
            }

            bool success = false;
            object caught = null;
            string resp;
            uint serial = 0;
            try
            {
                // The "f" command is only issued when the device lists it among its supported
                // commands; otherwise the method returns 0 before anything is sent.
                await this.SendArrayAsync("000f\n");
                await this.GetLineSerializedAsync('f');

                await this.SendArrayAsync("Y\n");
                resp = await this.GetLineSerializedAsync('\n', 1000, true);
                await this.GetLineSerializedAsync('\n');

                // The line read after "Y" must hold only a decimal unsigned number; non-numeric
                // text or a value above uint.MaxValue makes Convert throw, and that exception is
                // rethrown after cleanup.
                serial = Convert.ToUInt32(resp);
                success = true;
            }
            catch (Exception ex)
            {
                caught = ex;
            }

            // "Yff" is sent whether or not the read succeeded, so the device is left out of this
            // exchange even after a failure; any error from this send is swallowed so it cannot
            // hide the original one.
            try
            {
                await this.SendArrayAsync("Yff\n");
            }
            catch
            {
            }

            if (caught != null)
            {
                if (caught is Exception ex)
                {
                    // Rethrowing through ExceptionDispatchInfo keeps the original stack trace of
                    // the failure from the read sequence.
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
                else
                {
                    throw (Exception)caught;
                }
            }

            if (success)
            {
                return serial;
            }

            return 0;
        }

        /// <summary>
        /// Gets the debug log from devices that record this (MUX8-R2)
        /// </summary>
        public virtual async Task<DeviceFile> GetDebugLogAsync(string filename)
        {
            string path = await this.ExecAsync("zrdbg" + filename);
            // The path returned by the device is passed on unchecked to fetch the file.
            var deviceFile = await this.GetFilesAsync(path);

            return deviceFile;
        }
    }
}
