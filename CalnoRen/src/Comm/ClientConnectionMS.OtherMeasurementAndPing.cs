/*
 * Sends device settings and measurement requests to the instrument as binary commands or scripts.
 * SetBaseCurrentRangeAsync and SendPingAsync act only on MS_NEXT and MS_PICO devices.
 * ReceiveMeasurementAsync resets the per-measurement state, applies mux settings and the mux
 * channel when the device uses the protocol mux type, and then hands control to the method's own
 * receive routine. GetResponseMSAsync sends a command string and reads back one result line.
 */
using CalnoRen.Core.Common;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Devices.BuiltInPicoTrace;
using CalnoRen.Errors;
using CalnoRen.Eventing;
using CalnoRen.Methods;
using CalnoRen.Plottables;
using CalnoRen.Scripting;
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

#nullable enable

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        public async Task SetBaseCurrentRangeAsync(short currentRange)
        {
            // Only these two device types accept the range command; on any other type the method
            // does nothing.
            bool cellOn = _deviceSerial.Type == DeviceType.MS_NEXT || _deviceSerial.Type == DeviceType.MS_PICO;

            if (cellOn)
            {
                short valToSend = currentRange;

                // The payload is sent big-endian, so the value 3 becomes the bytes 0x00, 0x03 on a
                // little-endian host.
                if (BitConverter.IsLittleEndian)
                    valToSend = BinaryPrimitives.ReverseEndianness(valToSend);

                byte[] bytes = BitConverter.GetBytes(valToSend);

                await SendCommandMSAsync(0x8D, bytes);
            }
        }

        private async Task<(string, string)> SetMuxSettingsInternalAsync(MuxModel muxModel, Method.MuxSettings muxSettings)
        {
            // The script is built from the connection's comm type, the device's mux model and the
            // protocol bits taken from the settings.
            string script = new MuxConfigScript(CommTypeSetting, Capabilities.MuxModel, muxSettings.GetMuxProtocolSettingsBitsMS()).ToString();
            string request = script;
            // The script is returned with the response so the caller can check the response
            // against the request it came from.
            string response = await StartSetterMethodScriptInternalAsync(script, _timeOutInMilliSeconds);
            return (request, response);
        }

        private async Task SetMuxSettingsAsync(MuxType muxType, Method.MuxSettings muxSettings)
        {
            (string script, string response) = await SetMuxSettingsInternalAsync(Capabilities.MuxModel, muxSettings);

            await HandleMethodScriptErrorsAsync(script, response);
            // The new settings are recorded only once the error handling has returned.
            _currentMuxSettings = muxSettings;
        }

        public async Task<ActiveMeasurement> ReceiveMeasurementAsync(Method method, int channel, int muxChannel, MeasType measType, TaskBarrier signals)
        {
            // Counters and flags are cleared so that state left from an earlier measurement does
            // not carry into this one.
            _measurementCount = 0;
            _measurementStarted = false;
            _measurementFinished = false;
            PGStatMode = method.PGStatMode;
            PGStatChannel = method.SelectedPotentiostatChannel;

            bool appliedMuxSettings = method.MuxMethod != MuxMethod.None && Capabilities.MuxType == MuxType.Protocol;

            if (appliedMuxSettings)
                await SetMuxSettingsAsync(Capabilities.MuxType, method.MuxSett);

            // A mux channel of -1 skips channel selection.
            if(Capabilities.MuxType == MuxType.Protocol && muxChannel != -1)
                await SetMuxChannelAsync(muxChannel);

            if (!Capabilities.EnableBipot && (method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
            {
                // This clears the bipot flag on the caller's method object itself, so the change
                // stays after this call.
                method.ExtraValueMsk &= ~ExtraValueMask.BipotWE;
            }

            var actMeas = await method.ReceiveMeasurementMSAsync(this, muxChannel, measType, null, signals);
            actMeas.Channel = channel;
            return actMeas;
        }

        /// <summary>
        /// Sends a command and reads its response line. Returns null if no response was read.
        /// </summary>
        public async Task<string?> GetResponseMSAsync(string command, int lineTimeout)
        {
            string? result = null;
            try
            {
                await SendCommandStringAsync(command);
                // Everything up to the first 'e' is read and discarded before the result line is
                // read.
                await ReadLineAsync('e', _timeOutInMilliSeconds, true, null);
                result = await ReadLineAsync('\n', _timeOutInMilliSeconds, true, null); // expect result
                if (!string.IsNullOrEmpty(result))
                    return result;
                // If the first read gave null or an empty line, one more read is tried using the
                // caller's lineTimeout.
                result = await ReadLineAsync('\n', lineTimeout, true, null); // if not succesful, re-read
            }
            catch (Exception e)
            {
                // On a failure the error is reported, and whatever result was read before it,
                // possibly null, is returned.
                OnCommError(e);
            }
            return result;
        }

        /// <summary>
        /// Forces firmware to flush logging queues.
        /// Essential for processing events from other threads (e.g. battery voltage warning)
        /// </summary>
        public async Task SendPingAsync()
        {
            if (_deviceSerial.Type == DeviceType.MS_NEXT || _deviceSerial.Type == DeviceType.MS_PICO)
            {
                // The ping command carries an empty payload.
                await SendCommandMSAsync(0xC2, new byte[0]);
            }
        }
    }
}
