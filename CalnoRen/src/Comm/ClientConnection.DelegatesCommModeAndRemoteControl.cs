/*
 * Holds the remote-control side of a client connection. It declares delegate types for message and
 * communication-error callbacks and the CommMode enum. It sends a DC potential as a two-byte raw
 * DAC value, and sends an eight-hex-digit read command after a ReadPacketWithTimeoutAsync call for
 * 'E'. It also polls a buffer for a terminator character until a timeout, reporting timeouts
 * through OnCommError instead of throwing.
 */
namespace CalnoRen.Comm
{
    using MathNet.Numerics;
    using Newtonsoft.Json;
    using CalnoRen.Comm;
    using CalnoRen.Data;
    using CalnoRen.Devices;
    using System;
    using System.Buffers;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Threading.Tasks;

    public partial class ClientConnection : INotifyPropertyChanged
    {
        #region Events
        public delegate void MessageEventHandler(object sender, string message);

        public delegate void EventHandlerCommError(Exception exception);
        #endregion
        #region Enums

        /// <summary>
        /// Enumerate the different MassCom communication modes
        /// </summary>
        public enum CommMode
        {
            MODE_NORMAL,
            MODE_FAST,
            MODE_DEBUG,
            dStat,
            Stat,
            background,
            Idle_OpenCellWhenIdle,
            Idle_CloseCellWhenIdle
        }

        #endregion //Enums

        public async Task RemoteControlSetDCVoltageAsync(float potential)
        {
            // The potential is stored before the bipot sign flip, so this field keeps the caller's
            // sign.
            _lastPotentialSet = potential;

            if (Capabilities.IsEmStatBipotBoard)
            {
                potential = -potential;
            }

            // The raw value is sent low byte first, then high byte; for example, 0x1234 goes out
            // as 0x34 and 0x12, and any bits above 16 are dropped.
            int stage = Capabilities.DACPotential.ToRaw(potential, true);
            await RemoteControlAsync('D', stage & 0xFF, (stage & 0xFF00) >> 8);
        }

        protected async Task RaiseCommErrorAsync()
        {
            if (OnCommErrorAsync != null)
            {
                await OnCommErrorAsync.InvokeAsync(this, null);
            }
        }

        public async Task RemoteControlReadAsync(int leadByte, ushort packedValue)
        {
            // Only values above 16 are rejected here; a negative leadByte gets through to the
            // length check below.
            if (leadByte > 16) throw new Exception("ERR_aepp_num_bytes_remote_control_read");

            await ReadPacketWithTimeoutAsync('E', 0, 500, true, null);

            int highByte = (packedValue >> 8) & 0xFF;
            int lowByte = packedValue & 0xFF;

            // Each part is two uppercase hex digits behind a "00" prefix; for example, leadByte 3
            // and packedValue 0x0A1F give "00030A1F".
            string code = "00" + leadByte.ToString("X").PadLeft(2, '0') + highByte.ToString("X").PadLeft(2, '0') + lowByte.ToString("X").PadLeft(2, '0');

            // A negative leadByte formats as eight hex digits, so the code grows past eight
            // characters and is rejected.
            if (code.Length != 8) throw new ArgumentException("result");

            await SendCommandAsync(code);
        }

        async Task<bool> PopMessageRCAsync(Buffer buffer, long timeoutMs, char terminator, bool throwOnTimeout)
        {
            if (buffer == null)
                buffer = GetBuffer();
            // The timeout is measured from this restart, once per call, not per loop pass.
            _stopwatch.Restart();
            while (true)
            {
                await buffer.FillBufferAsync();
                int index = buffer.ToString().IndexOf(terminator);
                // A terminator at position zero returns true without popping anything.
                if (index == 0)
                    return true;

                if (index > 0)
                {
                    await buffer.PopAsync(index, 0);
                    return true;
                }

                //end character not found
                // clean buffer
                buffer.Clear();
                // check if timeout is reached
                if (_stopwatch.ElapsedMilliseconds >= timeoutMs)
                {
                    // Even when throwOnTimeout is set, nothing is thrown; the error goes to
                    // OnCommError and false is returned.
                    if (throwOnTimeout)
                    {
                        Exception timeoutError = new TimeoutException("ERR_aepp_read_operation_timed_out_for_" + terminator);
                        OnCommError(timeoutError);
                    }

                    return false;
                }
            }
        }
    }
}
