using Newtonsoft.Json.Linq;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    /// <summary>
    /// A class that represents a client connection to the CalnoRen stand-alone
    /// </summary>
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Reads string, with a timeout.
        /// </summary>
        /// <param name="terminator">The char that precedes the string.</param>
        /// <param name="MinimumLen">The number of chars to read after the terminator.</param>
        /// <param name="TimeOut">The timeout.</param>
        /// <param name="throwException">if true, a timeout error is reported</param>
        /// <param name="buffer">The buffer to read from, the output buffer when null.</param>
        /// <returns></returns>
        private async Task<string> GetStringWithTimeout(char terminator, int MinimumLen, long TimeOut, bool throwException, Buffer buffer = null)
        {
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            // The stopwatch is an instance field shared with WaitForChar, so only one timed read
            // per connection can run at a time.
            this._stopwatch.Restart();

            do
            {
                // The buffer is refilled only once it already holds more than MinimumLen chars;
                // below that, PeekAsync alone drives the read.
                if (buffer.CharsInBuffer > MinimumLen)
                {
                    await buffer.FillBufferAsync(); // make sure local is most recent received for assessment below.
                }
                int nextchar = await buffer.PeekAsync();

                // The terminator alone is not enough: the return waits until the terminator plus
                // MinimumLen chars are buffered.
                if (nextchar == terminator && buffer.CharsInBuffer > MinimumLen)
                {
                    // Popping MinimumLen + 1 chars takes the terminator too; Substring(1) drops
                    // it, so MinimumLen = 8 with "i1234ABCD" queued returns "1234ABCD".
                    return (await buffer.PopAsync(1 + MinimumLen)).Substring(1);
                }

                // A leading char other than the terminator is stale data from another exchange; it
                // is cut away so the next pass peeks at the terminator or an empty buffer.
                if (nextchar != -1 && nextchar != terminator)
                {
                    // the next char is part of a different communication
                    int indexOfTerminator = buffer.IndexOf(terminator);
                    if (indexOfTerminator == -1)
                    {
                        await buffer.PopAsync(buffer.CharsInBuffer); //discard the whole buffer contents
                    }
                    else
                    {
                        // Popping exactly indexOfTerminator chars leaves the terminator at the
                        // front, where the next pass can match it.
                        await buffer.PopAsync(indexOfTerminator); //the following chars ARE part of the communication, only cut off the previous part.
                    }
                }
            }
            while (this._stopwatch.ElapsedMilliseconds < TimeOut);

            this._stopwatch.Stop();
            // With throwException false, a timeout shows only as the empty string, which callers
            // must tell apart from a real reply.
            if (throwException)
            {
                Exception timeoutEx = new TimeoutException("Timeout gevangen bij wachten op " + terminator.ToString());
                this.OnCommError(timeoutEx);
            }
            return string.Empty;
        }

        /// <summary>
        /// Detects if the connected stand-alone has a newer firmware version that has new multiplexer support protocol
        /// </summary>
        internal async Task CheckFirmwareForMuxSupportAsync()
        {
            try
            {
                if (!SupportsRemoteCommand('i'))
                {
                    //firmware does not have remote access capability
                    //leave default mux behavior

                    this.Capabilities.NumMuxChannels = this.Capabilities.MaxMuxChannels;
                    this.Capabilities.MuxType = MuxType.AuxAddress;
                    return;
                }

                // The command has to be issued first; the reply is then read as 8 chars within
                // 1000 ms.
                await RemoteControlAsync('i');
                var answer = await this.ReadPacketWithTimeoutAsync('i', 8, 1000, true, null);
                long decoded = HexToDec(answer);

                // The low 16 bits must equal 0x3B9B for the reply to count as the new protocol;
                // the high 16 bits give the channel count, so 0x00103B9B yields 16 channels.
                if ((decoded & 0xFFFF) == 0x3B9B)
                {
                    this.Capabilities.NumMuxChannels = (int)((decoded >> 16) & 0xFFFF);
                    this.Capabilities.MuxType = MuxType.Protocol;
                    return;
                }
            }
            catch (Exception)
            {
                //fall back to the default mux behavior
            }
            // Reached on any exception or an unrecognised reply, so every failure leaves the same
            // AuxAddress default as firmware without command 'i'.
            this.Capabilities.NumMuxChannels = this.Capabilities.MaxMuxChannels;
            this.Capabilities.MuxType = MuxType.AuxAddress;
        }


        /// <summary>
        /// Reads the current of the specified channel from the current ADC.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The current.</returns>
        internal async Task<float> ReadAdcCurrentAsync(int channel)
        {
            AnalogComponent adc = this.Capabilities.ADCCurrent;
            long raw = await this.ReadRawAdcAsync(channel);
            // The raw value is narrowed to int before conversion; a reading beyond the int range
            // would wrap.
            return adc.FromRaw((int)raw, true);
        }

        /// <summary>
        /// Sends a remote command and reads its response.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="argument">The argument passed with the response request.</param>
        /// <returns>The response.</returns>
        private async Task<string> SendCommandAsync(char command, int argument)
        {
            await this.RemoteControlAsync(command);
            // The reply is read with a fixed 500 ms timeout, and a timeout is reported.
            return await this.ReadPacketWithTimeoutAsync(command, argument, 500, true, null);
        }

        /// <summary>
        /// Switches the stirrer on or off.
        /// </summary>
        /// <param name="enabled">if true, the stirrer is switched on</param>
        internal async Task SetStirrerAsync(bool enabled)
        {
            // Argument 1 switches the stirrer on, 2 switches it off.
            await RemoteControlAsync('v', enabled ? 1 : 2);
            // Stirrer is set only after the command returns, so an exception leaves the previous
            // state.
            this.Stirrer = enabled;
        }
    }
}
