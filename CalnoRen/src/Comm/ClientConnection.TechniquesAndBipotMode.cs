/*
 * Adds technique discovery and bipot-mode control to the connection. GetSupportedTechniquesASync
 * picks its source by device kind: the capabilities list, a PS4-specific query, or a generic
 * request and reply. Whatever it finds is kept in supportedTechniques, and later calls return that
 * field as it is. SetBipotModeAsync writes a mode byte, reapplies the current range, and only then
 * records BipotMode.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the measurement techniques the device supports, cached in supportedTechniques after the first
        /// successful lookup so later calls skip device traffic.
        /// </summary>
        public async Task<int[]> GetSupportedTechniquesASync()
        {
            // The cache is keyed on null only, so an empty array from a successful lookup is also
            // kept and returned.
            if (this.supportedTechniques != null)
                return this.supportedTechniques;

            if (this.Capabilities.DeviceType == enumDeviceType.CalnoRen)
            {
                this.supportedTechniques = this.Capabilities.SupportedMethods;
                return this.supportedTechniques;
            }

            if (this is ClientConnectionPS4)
            {
                string techniques = await (this as ClientConnectionPS4).GetSupportedTechniquesAsync();
                this.supportedTechniques = this.ParseTechniqueCodes(techniques);
                return this.supportedTechniques;
            }

            await this.RemoteControlAsync('C', 0x74, 0);

            try
            {
                // The reply is read only after the request on the line above has been sent, so
                // these two steps must stay in this order.
                string configuration = await this.ReadResponseAsync('C', (char)0x2A, true);
                this.supportedTechniques = this.ParseTechniqueCodes(configuration);
            }
            catch (UnknownCommandException)
            {
                // This fallback is used when the device rejects the query as unknown. It is cached
                // like a parsed result, so the query is not tried again.
                this.supportedTechniques = new int[] { 0, 1, 2, 5, 7, 8, 12 };
            }

            return this.supportedTechniques;
        }


        private async Task<string> ReadKeyAsync()
        {
            await this.SendCommandAsync(StringTable.Get(-932514321));

            return await this.ReadResponseAsync('K', '*', true);
        }

        private async Task<bool> WaitResponseAsync(char commandCode, Buffer replyBuffer)
        {
            return await this.TryWaitForCharAsync(commandCode, this._timeOutInMilliSeconds, true, replyBuffer);
        }

        private async Task RunActionAsync(System.Action action)
        {
            await this.RunAsync(new Task(action));
        }


        public async Task SetBipotModeAsync(Method.EnumCalnoRenBipotMode mode)
        {
            byte modeCode = 0;
            switch (mode)
            {
                case Method.EnumCalnoRenBipotMode.constant:
                    modeCode = 224;
                    break;

                case Method.EnumCalnoRenBipotMode.offset:
                    modeCode = 96;
                    break;

                default:
                    // Any other enum value throws before anything is sent, leaving the device and
                    // BipotMode unchanged.
                    throw new ArgumentOutOfRangeException(StringTable.Get(-932514814));
            }

            await this.RemoteControlAsync('W', modeCode);
            await this.SetBiPotOnAndCRAsync(this.BiPotCurrentRange);

            // BipotMode is set only after both awaited calls finish, so a failure in either one
            // keeps the previous value.
            this.BipotMode = mode;
        }

        private async Task SetBipotDacPotentialAsync(float potential)
        {
            int rawValue = this.Capabilities.DACPotential.ToRawBiPolar(potential);

            // The low byte goes first, then the next byte; for example 0x1234 is sent as 0x34 then
            // 0x12, and any higher bits are dropped.
            await this.RemoteControlAsync('o', rawValue & 0xFF, (rawValue & 0xFF00) >> 8);
        }
    }
}
