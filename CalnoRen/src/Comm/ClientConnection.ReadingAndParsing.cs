/*
 * Reads and decodes the character-framed serial protocol of a connected device, and wraps a few
 * device commands and a change-notifying property. Received characters collect in a Buffer, taken
 * from GetBuffer when none is passed. The wait helpers poll FillBuffer against the shared
 * _stopwatch until a marker character, a fixed-size packet or a terminator appears, and report
 * timeouts through OnCommError or a thrown TimeoutException. ParseMeasurement and
 * ParseStatusPacket decode hex characters at fixed offsets into potential, current, flags, an
 * auxiliary value and a pretreatment phase, scaled by the Capabilities converters.
 * TryProcessMessage handles unsolicited messages by their first character, and ProcessData drains
 * the buffer with it. Every wait helper restarts the one _stopwatch, so overlapping calls on a
 * connection would reset each other's timeouts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Raises the event only when a handler is attached. Handlers live in the
            // propertyChanged delegate, which the custom add and remove accessors below maintain.
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The explicit accessors forward each subscription to the propertyChanged backing delegate
        /// that OnPropertyChanged invokes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        /// <summary>
        /// The value is stored in isSerialRead. The setter raises PropertyChanged with "Stirrer" on
        /// every assignment, even when the value does not change.
        /// </summary>
        public bool Stirrer
        {
            get
            {
                return isSerialRead;
            }
            set
            {
                isSerialRead = value;
                OnPropertyChanged("Stirrer");
            }
        }

        /// <summary>
        /// The last current set by the <see cref="SetCurrent(float)"/> method.
        /// </summary>
        public float LastCurrentSet
        {
            get { return _lastCurrentSet; }
            internal set { _lastCurrentSet = value; }
        }
        /// <summary>
        /// The last potential set by the <see cref="SetPotential(float)"/> method.
        /// </summary>
        public float LastPotentialSet
        {
            // SetPotential writes _lastPotentialSet before it applies any sign inversion, so this
            // holds the value the caller asked for, not the inverted value sent for the bipot
            // board.
            get { return _lastPotentialSet; }
            internal set { _lastPotentialSet = value; }
        }

        /// <summary>
        /// Resets all parameters. Only use this if you know what you are doing.
        /// </summary>
        public virtual void Reset()
        {
            // The base implementation always throws, so a connection supports a reset only when
            // this method is overridden.
            throw new NotImplementedException("Reset method is not implemented by this device");
        }

        /// <summary>
        /// Because this is an async method, the NotImplementedException is stored in the returned
        /// Task. It surfaces when the task is awaited, not when the method is called.
        /// </summary>
        public virtual async Task ResetAsync()
        {
            throw new NotImplementedException("Reset method is not implemented by this device");
        }

        /// <summary>
        /// Sets the output to "normal" mode, "debug" mode or "fast" mode. Normal mode is slow, but it comes with checksums, which are necessary to recover
        /// from communication errors. Fast mode is very fast, but it doesn't check for errors.
        /// </summary>
        /// <param name="mode">Specify the communication mode to use for measurements. See <see cref="CommMode"/> for more information.</param>
        public virtual void SetCommMode(CommMode mode)
        {
            // Each mode maps to one command character passed to ReadResponse: 'j' for normal, 'J'
            // for fast and 'D' for debug. Debug mode is skipped without any error when
            // Capabilities.SupportedCommands lacks "D", so the caller cannot tell it was not
            // applied. Any other enum value throws ArgumentOutOfRangeException.
            switch (mode)
            {
                case CommMode.MODE_NORMAL:
                    ReadResponse('j');
                    break;
                case CommMode.MODE_FAST:
                    ReadResponse('J');
                    break;
                case CommMode.MODE_DEBUG:
                    if (Capabilities.SupportedCommands.Contains("D"))
                    {
                        ReadResponse('D');
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }
        /// <summary>
        /// Nothing here is awaited. The synchronous ReadResponse calls run on the caller's thread,
        /// and the returned task is already complete when the method returns.
        /// </summary>
        public virtual async Task SetCommModeAsync(CommMode mode)
        {
            switch (mode)
            {
                case CommMode.MODE_NORMAL:
                    ReadResponse('j');
                    break;
                case CommMode.MODE_FAST:
                    ReadResponse('J');
                    break;
                case CommMode.MODE_DEBUG:
                    if (Capabilities.SupportedCommands.Contains("D"))
                    {
                        ReadResponse('D');
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        /// <summary>
        /// Put the connected device into download mode. This allows us to upgrade the firmware of devices
        /// that were shipped with old firmware and where the in-application upgrade isn't possible.
        /// Deprecated, use <see cref="Device.SetDownloadModeSettings(enumDeviceType)"/>
        /// </summary>
        public bool EnterDownloadMode()
        {
            // Delegates to Device.SetDownloadModeSettings with this connection's DeviceType. The
            // result is whatever Device.InDownloadMode reports right after that call.
            Device.SetDownloadModeSettings(DeviceType);
            return Device.InDownloadMode;
        }
        /// <summary>
        /// Has no await, so it runs the same synchronous call and returns an already-completed
        /// task.
        /// </summary>
        public virtual async Task<bool> EnterDownloadModeAsync()
        {
            Device.SetDownloadModeSettings(DeviceType);
            return Device.InDownloadMode;
        }

        /// <summary>
        /// Read the current potential reading from the device.
        /// </summary>
        /// <returns></returns>
        public virtual float ReadPotential()
        {
            // The potential is read from the AD channel named by Capabilities.ChannelPotential, so
            // the channel used depends on the device's capabilities.
            return ReadADChannelPotential(Capabilities.ChannelPotential);

        }
        /// <summary>
        /// Calls the synchronous ReadADChannelPotential, so this task completes before it is
        /// returned.
        /// </summary>
        public virtual async Task<float> ReadPotentialAsync()
        {
            return ReadADChannelPotential(Capabilities.ChannelPotential);

        }

        /// <summary>
        /// Sets the potential on the cell.
        /// </summary>
        public virtual void SetPotential(float val)
        {
            _lastPotentialSet = val;
            // calculate and send the correct value
            int iVal;
            if (Capabilities.IsEmStatBipotBoard)
            {
                val = -val; //for EmStat with bipotboard: invert counter electrode
            }
            // Converts the requested potential to a raw DAC integer using the DACPotential scale
            // of the current capabilities.
            iVal = Capabilities.DACPotential.ToRaw(val, true);
            // Sends the raw value as two byte arguments, low byte first. For example, iVal 0x1234
            // sends 0x34 and then 0x12. Any bits above the lowest 16 are not transmitted.
            RemoteControl('D', (iVal & 0xFF), (iVal & 0xFF00) / 256);
        }

        //waits until a certain character is found
        internal bool TryWaitForChar(char character, long timeout, bool throwTimeoutExceptions, Buffer buffer)
        {
            // A null buffer is replaced by the connection's buffer from GetBuffer, so the method
            // consumes shared input.
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            // Restarts the shared stopwatch; the timeout in milliseconds counts from here.
            _stopwatch.Restart();
            // The loop body runs at least once, so even a zero or negative timeout still performs
            // one fill and one search.
            do
            {
                buffer.FillBuffer();
                // Converts the whole buffered text to a string and searches it for the first
                // occurrence of the marker.
                var indOfChar = buffer.ToString().IndexOf(character);
                if (indOfChar == 0)
                {
                    return true;
                }
                else if (indOfChar > 0)
                {
                    // Drops everything before the marker but keeps the marker itself, so the next
                    // reader finds it at position 0. For example, with 'T' and buffer "xxT12", two
                    // characters are popped and "T12" remains.
                    buffer.Pop(indOfChar, 0);
                    return true;
                }
                else
                {
                    // When the marker is absent, all buffered text is discarded. Input that
                    // arrived before the marker is lost, and the next pass sees only newly read
                    // characters.
                    buffer.Clear();
                }
            } while (_stopwatch.ElapsedMilliseconds < timeout);
            // On timeout, the TimeoutException is not thrown here. It is built from a resource
            // string plus the awaited character and handed to OnCommError. The method then returns
            // false.
            if (throwTimeoutExceptions)
            {
                var ex = new TimeoutException(ResourceStrings.GetString(-932514759) + character.ToString());
                OnCommError(ex);
            }
            return false;
        }
        /// <summary>
        /// Contains no await, so it polls synchronously and blocks the caller just as
        /// TryWaitForChar does.
        /// </summary>
        internal async Task<bool> TryWaitForCharAsync(char character, long timeout, bool throwTimeoutExceptions, Buffer buffer)
        {
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            _stopwatch.Restart();
            do
            {
                buffer.FillBuffer();
                var indOfChar = buffer.ToString().IndexOf(character);
                if (indOfChar == 0)
                {
                    return true;
                }
                else if (indOfChar > 0)
                {
                    buffer.Pop(indOfChar, 0);
                    return true;
                }
                else
                {
                    buffer.Clear();
                }
            } while (_stopwatch.ElapsedMilliseconds < timeout);
            if (throwTimeoutExceptions)
            {
                var ex = new TimeoutException(ResourceStrings.GetString(-932514759) + character.ToString());
                OnCommError(ex);
            }
            return false;
        }

        //waits until a character followed by a value of a fixed size is found
        internal string ReadPacket(char character, int size, Buffer buffer)
        {
            // Uses the connection-wide _timeOutInMilliSeconds and always reports a timeout through
            // OnCommError.
            string val = ReadPacketWithTimeout(character, size, _timeOutInMilliSeconds, true, buffer);
            return val;
        }
        /// <summary>
        /// Awaits ReadPacketWithTimeoutAsync. That method has no await of its own, so this call
        /// also completes synchronously.
        /// </summary>
        internal async Task<string> ReadPacketAsync(char character, int size, Buffer buffer = null)
        {
            string val = await ReadPacketWithTimeoutAsync(character, size, _timeOutInMilliSeconds, true, buffer);
            return val;
        }
        /// <summary>
        /// Returns exactly size characters following the marker, without the marker, and removes
        /// both from the buffer. On timeout it returns an empty string.
        /// </summary>
        internal string ReadPacketWithTimeout(char character, int size, long timeout, bool throwTimeoutExceptions, Buffer buffer)
        {
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            _stopwatch.Restart();
            do
            {
                //read if there is any left to read
                buffer.FillBuffer();

                // Peek inspects the first buffered character without consuming it and yields -1
                // when nothing is buffered.
                int peekval = buffer.Peek();
                // Requires more than size buffered characters so that the marker and its full
                // payload are present. For example, 'U' with size 16 needs 17 characters: Pop(17)
                // returns "U" plus 16 characters, and Substring(1) keeps the 16.
                if (peekval == character && buffer.CharsInBuffer > size)
                {
                    string val = buffer.Pop(1 + size, 0).Substring(1);
                    return val;
                }
                else if (peekval != -1 && peekval != character)
                {
                    // should never happen, return and empty buffer
                    int index = buffer.IndexOf(character, 0);
                    // Runs when the buffer starts with a character other than the marker. The
                    // whole buffer is dropped if the marker occurs nowhere; otherwise only the
                    // text before the marker is dropped. When the buffer starts with the marker
                    // but the payload is incomplete, nothing is removed and the loop simply
                    // refills.
                    if (index == -1)
                        // character not found, empty buffer completely
                        buffer.Pop(buffer.CharsInBuffer, 0);
                    else
                        // character found, empty to the part where the character
                        // starts to be able to match the character at the first position
                        buffer.Pop(index, 0);
                }
            } while (_stopwatch.ElapsedMilliseconds < timeout);
            // Same timeout handling as the wait helpers: the exception goes to OnCommError, and
            // the caller receives an empty string.
            if (throwTimeoutExceptions)
            {
                var ex = new TimeoutException(ResourceStrings.GetString(-932514759) + character.ToString());
                OnCommError(ex);
            }
            return string.Empty;
        }
        /// <summary>
        /// The async twin has no await inside its polling loop, so it blocks the calling thread
        /// until it finds a packet or times out.
        /// </summary>
        internal async Task<string> ReadPacketWithTimeoutAsync(char character, int size, long timeout, bool throwTimeoutExceptions, Buffer buffer)
        {
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            _stopwatch.Restart();
            do
            {
                //read if there is any left to read
                buffer.FillBuffer();

                int peekval = buffer.Peek();
                if (peekval == character && buffer.CharsInBuffer > size)
                {
                    string val = buffer.Pop(1 + size, 0).Substring(1);
                    return val;
                }
                else if (peekval != -1 && peekval != character)
                {
                    // should never happen, return and empty buffer
                    int index = buffer.IndexOf(character, 0);
                    if (index == -1)
                        // character not found, empty buffer completely
                        buffer.Pop(buffer.CharsInBuffer, 0);
                    else
                        // character found, empty to the part where the character
                        // starts to be able to match the character at the first position
                        buffer.Pop(index, 0);
                }
            } while (_stopwatch.ElapsedMilliseconds < timeout);
            if (throwTimeoutExceptions)
            {
                var ex = new TimeoutException(ResourceStrings.GetString(-932514759) + character.ToString());
                OnCommError(ex);
            }
            return string.Empty;
        }

        //waits until a char-value-terminationCharacter pair is found.
        //The termination character will not be included in the value
        internal string ReadResponse(char character, char terminationCharacter, bool throwTimeoutExceptions)
        {
            // Passes a null buffer and clearBuffer true, so the wait goes through WaitForChar with
            // the connection-wide timeout.
            string val = ReadResponseWithTimeout(character, terminationCharacter, _timeOutInMilliSeconds, throwTimeoutExceptions, null, true);
            return val;
        }
        internal async Task<string> ReadResponseAsync(char character, char terminationCharacter, bool throwTimeoutExceptions)
        {
            string val = await ReadResponseWithTimeoutAsync(character, terminationCharacter, _timeOutInMilliSeconds, throwTimeoutExceptions, null, true);
            return val;
        }
        /// <summary>
        /// Works in two steps: it waits until the marker is at the front of the buffer, then reads
        /// up to the terminator and strips the marker. For example, with 'j', '\n' and a buffer
        /// holding "zzj1A\n", the TryWaitForChar path pops "zz", ReadLine returns "j1A", and the
        /// result is "1A".
        /// </summary>
        internal string ReadResponseWithTimeout(char character, char terminationCharacter, long timeout, bool throwTimeoutExceptions, Buffer buffer, bool clearBuffer)
        {
            if (clearBuffer)
            {
                bool found = WaitForChar(character, timeout, throwTimeoutExceptions, buffer);
                if (!found)
                {
                    return string.Empty;
                }
            }
            else
            {
                bool found = TryWaitForChar(character, timeout, throwTimeoutExceptions, buffer);
                if (!found)
                {
                    return string.Empty;
                }
            }

            string val = ReadLine(terminationCharacter, timeout, throwTimeoutExceptions, buffer);
            // An empty string from ReadLine means it timed out, or that the terminator was the
            // very first character. Either case is returned as empty rather than passed to
            // Substring.
            if (val == string.Empty)
            {
                return string.Empty;
            }
            else
            {
                return val.Substring(1);
            }
        }
        /// <summary>
        /// Waits for the marker through TryWaitForCharAsync, then reads to the terminator with
        /// ReadLineAsync and removes the leading marker. Neither helper awaits anything internally.
        /// </summary>
        internal async Task<string> ReadResponseWithTimeoutAsync(char character, char terminationCharacter, long timeout, bool throwTimeoutExceptions, Buffer buffer, bool clearBuffer)
        {
            if (clearBuffer)
            {
                bool found = await TryWaitForCharAsync(character, timeout, throwTimeoutExceptions, buffer);
                if (!found)
                {
                    return string.Empty;
                }
            }
            else
            {
                bool found = await TryWaitForCharAsync(character, timeout, throwTimeoutExceptions, buffer);
                if (!found)
                {
                    return string.Empty;
                }
            }

            string val = await ReadLineAsync(terminationCharacter, timeout, throwTimeoutExceptions, buffer);
            if (val == string.Empty)
            {
                return string.Empty;
            }
            else
            {
                return val.Substring(1);
            }
        }

        //reads until a certain character is found
        internal string ReadLine(char character, long timeout, bool throwTimeoutExceptions = false, Buffer buffer = null)
        {
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            // index marks where the next search starts. After each refill it moves to the previous
            // end of the buffer, so characters already searched are not scanned again.
            int index = 0;
            _stopwatch.Restart();
            // The first pass searches before any FillBuffer call, so a terminator that is already
            // buffered is returned without reading from the port.
            do
            {
                //read if there is any left to read
                int indOfDivide = buffer.IndexOf(character, index);
                if (indOfDivide != -1)
                {
                    // Returns the text before the terminator, then removes that text together with
                    // the terminator. For example, "abc;de" with ';' returns "abc" and leaves "de"
                    // buffered. A terminator at index 0 returns an empty string.
                    string val = buffer.TextBuilder.ToString(0, indOfDivide);
                    buffer.TextBuilder.Remove(0, indOfDivide + 1);
                    return val;
                }
                else
                {
                    index = buffer.CharsInBuffer;
                    buffer.FillBuffer();
                }
            } while (_stopwatch.ElapsedMilliseconds < timeout);
            // Unlike the wait helpers, ReadLine throws the TimeoutException itself instead of
            // passing it to OnCommError. When throwing is off, a timeout returns an empty string.
            if (throwTimeoutExceptions)
            {
                throw new TimeoutException(ResourceStrings.GetString(-932514607));
            }
            return string.Empty;
        }
        /// <summary>
        /// Has no await, so the loop polls synchronously on the caller's thread.
        /// </summary>
        internal async Task<string> ReadLineAsync(char character, long timeout, bool throwTimeoutExceptions = false, Buffer buffer = null)
        {
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            int index = 0;
            _stopwatch.Restart();
            do
            {
                //read if there is any left to read
                int indOfDivide = buffer.IndexOf(character, index);
                if (indOfDivide != -1)
                {
                    string val = buffer.TextBuilder.ToString(0, indOfDivide);
                    buffer.TextBuilder.Remove(0, indOfDivide + 1);
                    return val;
                }
                else
                {
                    index = buffer.CharsInBuffer;
                    buffer.FillBuffer();
                }
            } while (_stopwatch.ElapsedMilliseconds < timeout);
            if (throwTimeoutExceptions)
            {
                throw new TimeoutException(ResourceStrings.GetString(-932514607));
            }
            return string.Empty;
        }

        /// <summary>
        /// Handles the message at the start of the buffer.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns>False when no data is available or a message is not complete yet.</returns>
        internal virtual bool TryProcessMessage(Buffer buffer)
        {
            // Read the first character from the buffer.
            if (buffer == null)
            {
                // A null buffer is replaced by the shared connection buffer.
                buffer = GetBuffer();
            }
            // Only peeks at the first character. -1 means the buffer is empty, and returning false
            // then ends the ProcessData loop.
            int incomingByte = buffer.Peek();
            if (incomingByte != -1)
            { //data available
                bool returnValue;
                switch (incomingByte)
                {
                    // Any of these characters at the front discards the entire buffer, including
                    // whatever later messages it holds.
                    case '!':
                    case '#':
                    case '?':
                        buffer.Pop(buffer.CharsInBuffer, 0); //clear all
                        returnValue = true;
                        break;
                    case 'R':
                    case 'r':
                        // The reset handler, if subscribed, is called with null event arguments.
                        // Three characters are then popped as the reset message.
                        if (deviceResetHandler != null)
                            deviceResetHandler(this, null);
                        buffer.Pop(3, 0);
                        returnValue = true;
                        break;
                    // Handle the status information message.
                    case 'T':
                        // A status packet is 'T' followed by 20 payload characters, so at least 21
                        // must be buffered. Pop(21) then Substring(1) gives the 20-character text
                        // that ParseStatusPacket reads at offsets 0 to 19.
                        if (buffer.CharsInBuffer > 20) //character count of the status package
                        {
                            // Without a known DeviceType the packet is removed and no status event
                            // is raised.
                            if (DeviceType != enumDeviceType.None)
                            {
                                Status status = ParseStatusPacket(buffer.Pop(21, 0).Substring(1));
                                RaiseStatus(new StatusEventArgs(status));
                            }
                            else
                            {
                                buffer.Pop(21, 0); //remove status package
                            }
                        }
                        else
                        {
                            // The packet is incomplete, so more input is read and false is
                            // returned. The packet stays in the buffer, and ProcessData stops
                            // until it is called again.
                            buffer.FillBuffer();
                            returnValue = false;
                            break;
                        }
                        returnValue = true;
                        break;
                    case 'Q':
                        buffer.Pop(1, 0);
                        // Each 'Q' is consumed as one character and counted in _qcount.
                        _qcount++;
                        returnValue = true;
                        break;
                    case 's':
                        // 's' and 'M' are single-character messages that are consumed with no
                        // other action.
                        buffer.Pop(1, 0);
                        returnValue = true;
                        break;
                    case 'M':
                        buffer.Pop(1, 0);
                        returnValue = true;
                        break;
                    case 'X':
                    case 'h':
                        // 'X' or 'h' at the front discards everything buffered.
                        buffer.Pop(buffer.CharsInBuffer, 0); //clear buffer
                        returnValue = true;
                        break;
                    // An unrecognised character is dropped alone, and true is returned so that
                    // processing continues with the next character.
                    default:
                        //unknown byte, just pop it
                        buffer.Pop(1, 0);
                        returnValue = true;
                        break;
                }
                return returnValue;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Dispatches on the first buffered character. Nothing is awaited, so the whole method runs
        /// synchronously.
        /// </summary>
        internal virtual async Task<bool> TryProcessMessageAsync(Buffer buffer)
        {
            // Read the first character from the buffer.
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            int incomingByte = buffer.Peek();
            if (incomingByte != -1)
            { //data available
                bool returnValue;
                switch (incomingByte)
                {
                    case '!':
                    case '#':
                    case '?':
                        buffer.Pop(buffer.CharsInBuffer, 0); //clear all
                        returnValue = true;
                        break;
                    case 'R':
                    case 'r':
                        if (deviceResetHandler != null)
                            deviceResetHandler(this, null);
                        buffer.Pop(3, 0);
                        returnValue = true;
                        break;
                    // Handle the status information message.
                    case 'T':
                        if (buffer.CharsInBuffer > 20) //character count of the status package
                        {
                            Status status = ParseStatusPacket(buffer.Pop(21, 0).Substring(1));
                            RaiseStatus(new StatusEventArgs(status));
                        }
                        else
                        {
                            buffer.FillBuffer();
                            returnValue = false;
                            break;
                        }
                        returnValue = true;
                        break;
                    case 'Q':
                        buffer.Pop(1, 0);
                        _qcount++;
                        returnValue = true;
                        break;
                    case 's':
                        buffer.Pop(1, 0);
                        returnValue = true;
                        break;
                    case 'M':
                        buffer.Pop(1, 0);
                        returnValue = true;
                        break;
                    case 'X':
                    case 'h':
                        buffer.Pop(buffer.CharsInBuffer, 0); //clear buffer
                        returnValue = true;
                        break;
                    default:
                        //unknown byte, just pop it
                        buffer.Pop(1, 0);
                        returnValue = true;
                        break;
                }
                return returnValue;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Optional method that converts an old measurement package to the new format.
        /// </summary>
        /// <param name="fwVersion">A <see cref="System.Double"/> version number identifying the firmware version the measurement was performed with.</param>
        /// <param name="buff"></param>
        /// <returns></returns>
        public virtual OfflineBuffer ConvertMeasurementVersion(double fwVersion, OfflineBuffer buff)
        {
            // Throws unless overridden, so converting an older measurement package needs an
            // overriding implementation.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the single hex digit at offset 11 as the current-range byte; for example, 'A'
        /// gives 10. Capabilities maps that byte to a CurrentRange. The method returns null when
        /// the digit is not hex or when the mapping throws InvalidCRByte.
        /// </summary>
        protected internal CurrentRange GetCurrentRangeFromPackage(string package)
        {
            CurrentRange range = null;
            sbyte crVal;
            if (sbyte.TryParse(package.Substring(11, 1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out crVal))
            {
                try
                {
                    range = Capabilities.GetRangeFromCRByte(crVal);
                }
                catch (CurrentRange.InvalidCRByte)
                {

                }
            }
            return range;
        }

        /// <summary>
        /// Module specific method that reads the unparsed measurement package from the module during a measurement.
        /// </summary>
        /// <returns>A string that can be sent to the analyzer software to convert into measurement data.</returns>
        internal virtual string ReadDeviceInfo(Buffer buffer)
        {
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            // A measurement package is 'U' followed by 16 characters. It uses a fixed 10-second
            // timeout that is independent of _timeOutInMilliSeconds, and returns an empty string
            // on timeout.
            string inString = ReadPacketWithTimeout('U', 16, 10000, true, buffer);
            return inString;
        }
        /// <summary>
        /// Not an async method: it returns the task from ReadPacketWithTimeoutAsync directly,
        /// without awaiting it.
        /// </summary>
        internal virtual Task<string> ReadDeviceInfoAsync(Buffer buffer)
        {
            if (buffer == null)
            {
                buffer = GetBuffer();
            }
            var inString = ReadPacketWithTimeoutAsync('U', 16, 10000, true, buffer);
            return inString;
        }

        /// <summary>
        /// This method receives a measurement package from the module and separates it into a number of different values, which it
        /// uses to construct a updated Status object.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal virtual Status ParseMeasurement(Method method, Buffer buffer)
        {
            // The 16-character package is read at these offsets: 0–3 first raw word, 4–7 second
            // raw word, 8–9 extension byte, 9 pretreatment digit, 10 mode flags, 11 current range
            // and 12–15 auxiliary raw value. Offsets 8–9 and 9 overlap.
            string status = ReadDeviceInfo(buffer);

            // A timed-out read produces an empty string, and the method returns null with no
            // reading.
            if (string.IsNullOrEmpty(status))
            {
                return null;
            }
            // Create some default values for the machine
            CurrentReading cr = new CurrentReading();
            // The potential reading always uses the 1 V range with unknown timing. Only its Value
            // and ReadingStatus change below.
            VoltageReading vr = new VoltageReading()
            {
                Range = new PotentialRange(PotentialRanges.pr1V),
                TimingStatus = TimingStatus.Unknown,
                ReadingStatus = ReadingStatus.Unknown
            };

            // update the range variable in the returned current reading
            cr.CurrentRange = this.GetCurrentRangeFromPackage(status);


            // The meaning of the first two words depends on the method. For open circuit they are
            // current then potential; for galvanostatic methods, applied current then measured
            // potential; otherwise, potential then current.
            bool OcpMeasurement = (method is OpenCircuitPotentiometry);

            if (OcpMeasurement)
            {
                // Open-circuit current is multiplied by the packet's range factor right away,
                // using the ADC current scale.
                cr.Value = Capabilities.ADCCurrent.FromRaw((int)HexToDec(status.Substring(0, 4)), true) * cr.CurrentRange.Factor;
                vr.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(status.Substring(4, 4)), true);
            }
            else if (method.MethodIsGalvanostatic)
            {
                // A galvanostatic method that does not implement IPotentiometric leaves cr.Value
                // at its default.
                var ipotMethod = method as IPotentiometric;
                if (ipotMethod != null)
                {
                    // Galvanostatic current is converted with the DAC current scale and the
                    // method's applied range factor, not the range digit from the packet.
                    cr.Value = Capabilities.DACCurrent.FromRaw((int)HexToDec(status.Substring(0, 4)), true) * ipotMethod.AppliedCurrentRange.Factor;
                }
                vr.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(status.Substring(4, 4)), true);
            }
            else
            {
                // On CalnoRen the potential is converted with the ADC scale; other device types
                // use the DAC scale.
                if (Capabilities.DeviceType == enumDeviceType.CalnoRen) //PS4/EMP3/MultiTrace
                {
                    vr.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(status.Substring(0, 4)), true);
                }
                else
                {
                    vr.Value = Capabilities.DACPotential.FromRaw((int)HexToDec(status.Substring(0, 4)), true);
                }
                if (method is ACVoltammetry)
                    cr.Value = Capabilities.ADCCurrent.FromRaw((int)HexToDec(status.Substring(4, 4)), false);//AC can be negative too
                else
                    cr.Value = Capabilities.ADCCurrent.FromRaw((int)HexToDec(status.Substring(4, 4)), true);
            }

            // Compensate for Iamp in an ac method
            if (method is ACVoltammetry acVoltMethod)
            {
                // The AC current is multiplied by factorACI after ADC conversion and before the
                // range factor is applied further down.
                cr.Value *= acVoltMethod.factorACI;
            }

            // In offset bipot mode the potential is corrected by the bipot potential. A wrap is
            // then tracked across readings with measureStep, bipotCurrentScratch, abortRequested
            // and eepromLoaded, all of which keep their values between calls.
            if (Capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.offset)
            {
                //for offset emstat, substract measured off potential from potential output reading, but not for cyclic
                if (!(method is CyclicVoltammetry))
                {
                    // For example, with BeginPotential 0.2, BiPotPotential 0.1 and a converted
                    // value of 0.5, the result is 0.2 − 0.2 + 0.5 = 0.5.
                    vr.Value = method.BeginPotential - method.BiPotPotential * 2 + vr.Value;
                }
                else
                {
                    vr.Value -= method.BiPotPotential;
                }

                //detect overflow
                if (measureStep > 0 && !abortRequested && !eepromLoaded)
                {
                    // Starting from the second reading, a jump larger than MaxPotential between
                    // consecutive values sets one flag by direction: a drop sets abortRequested
                    // and a rise sets eepromLoaded. Once either flag is set, no further detection
                    // happens in this method.
                    if (Math.Abs(bipotCurrentScratch - vr.Value) > Capabilities.MaxPotential)
                    {
                        abortRequested = bipotCurrentScratch - vr.Value > 0;
                        eepromLoaded = bipotCurrentScratch - vr.Value < 0;
                    }
                }
                // The stored previous value is the corrected potential before any span shift, so
                // the next comparison uses unshifted values.
                bipotCurrentScratch = vr.Value;
                if (eepromLoaded)
                {
                    // The shift is one full DAC span, VRange × Gain. For example, with
                    // MaxPotential 2, a previous value of 1.9 and a new value of −1.9, the
                    // difference of 3.8 exceeds 2 and is positive, so abortRequested is set and
                    // the span is added.
                    vr.Value -= Capabilities.DACPotential.VRange * Capabilities.DACPotential.Gain;
                }
                else if (abortRequested)
                {
                    vr.Value += Capabilities.DACPotential.VRange * Capabilities.DACPotential.Gain;
                }
            }

            if (!method.MethodIsGalvanostatic && (method is DifferentialPulse || method is SquareWave))
            {
                // For differential pulse and square wave, the hex byte at offsets 8–9 extends the
                // current. A value of 1 adds one ADC span, 255 subtracts one, and any other value
                // leaves it unchanged. This happens before the range factor is applied.
                long sign = HexToDec(status.Substring(8, 2));
                switch (sign)
                {
                    case 1:
                        cr.Value += Capabilities.ADCCurrent.VRange * Capabilities.ADCCurrent.Gain;
                        break;
                    case 255:
                        cr.Value -= Capabilities.ADCCurrent.VRange * Capabilities.ADCCurrent.Gain;
                        break;
                }
            }

            // For every non-galvanostatic method, the current is scaled here by the factor of the
            // range read from the package.
            if (!method.MethodIsGalvanostatic)
            {
                cr.Value *= cr.CurrentRange.Factor;
            }

            // The hex digit at offset 10 holds bit flags. Bit 0 marks the potential reading, bit 1
            // gives Overload and bit 2 gives Underload. When both current bits are set, Underload
            // wins because it is assigned last.
            long mode = HexToDec(status[10].ToString());

            // The potential status becomes 1 if bit 0 is set, or if an open-circuit or
            // galvanostatic potential exceeds 99.5% of MaxPotential; otherwise it becomes 0. With
            // MaxPotential 2, that limit is 1.99.
            vr.ReadingStatus = (ReadingStatus)((((mode & 1) == 1) ||
                ((OcpMeasurement || method.MethodIsGalvanostatic) && vr.Value > this.Capabilities.MaxPotential * 0.995)) ? 1 : 0);

            cr.ReadingStatus = ReadingStatus.OK;
            if ((mode & 2) == 2)
            {
                cr.ReadingStatus = ReadingStatus.Overload;
            }
            if ((mode & 4) == 4)
            {
                cr.ReadingStatus = ReadingStatus.Underload;
            }

            //extract auxiliary value
            int bpVal = (int)HexToDec(status.Substring(12, 4));
            // The raw auxiliary value is always passed to Status. A converted bipot current is
            // built only when the method's ExtraValueMsk is BipotWE; otherwise an empty
            // CurrentReading is used.
            CurrentReading bpCr = new CurrentReading();
            if (method.ExtraValueMsk == ExtraValueMask.BipotWE)
            {
                double auxValueCurrent = Capabilities.ADCBiPot.FromRaw(bpVal, true);
                bpCr = new CurrentReading(auxValueCurrent * method.BiPotCR.Factor,
                    method.BiPotCR, GetCurrentStatus(auxValueCurrent), TimingStatus.Unknown);
            }

            Status.EnumPretreatmentPhase enumPretreatmentPhase;
            int enumValue;
            // The digit at offset 9 becomes the pretreatment phase. If it is not a decimal digit,
            // TryParse leaves 0, and that value is cast to the enum.
            int.TryParse(status[9].ToString(), out enumValue);
            enumPretreatmentPhase = (Status.EnumPretreatmentPhase)enumValue;

            //count the readings
            measureStep++;

            // Measurement packages carry no time-on-cell value here, so 0 is passed; status
            // packets decode one instead.
            double timeOnCell_s = 0;

            Status machine = new Status(vr, cr, bpCr, bpVal, timeOnCell_s, enumPretreatmentPhase, this.Capabilities, null, double.NaN);
            return machine;
        }
        /// <summary>
        /// Same decoding as ParseMeasurement. The awaited ReadDeviceInfoAsync task is already
        /// complete, so the whole method runs synchronously.
        /// </summary>
        internal virtual async Task<Status> ParseMeasurementAsync(Method method, Buffer buffer)
        {
            string status = await ReadDeviceInfoAsync(buffer);

            if (string.IsNullOrEmpty(status))
            {
                return null;
            }
            // Create some default values for the machine
            CurrentReading cr = new CurrentReading();
            VoltageReading vr = new VoltageReading()
            {
                Range = new PotentialRange(PotentialRanges.pr1V),
                TimingStatus = TimingStatus.Unknown,
                ReadingStatus = ReadingStatus.Unknown
            };

            // update the range variable in the returned current reading
            cr.CurrentRange = this.GetCurrentRangeFromPackage(status);


            bool OcpMeasurement = (method is OpenCircuitPotentiometry);

            if (OcpMeasurement)
            {
                cr.Value = Capabilities.ADCCurrent.FromRaw((int)HexToDec(status.Substring(0, 4)), true) * cr.CurrentRange.Factor;
                vr.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(status.Substring(4, 4)), true);
            }
            else if (method.MethodIsGalvanostatic)
            {
                var ipotMethod = method as IPotentiometric;
                if (ipotMethod != null)
                {
                    cr.Value = Capabilities.DACCurrent.FromRaw((int)HexToDec(status.Substring(0, 4)), true) * ipotMethod.AppliedCurrentRange.Factor;
                }
                vr.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(status.Substring(4, 4)), true);
            }
            else
            {
                if (Capabilities.DeviceType == enumDeviceType.CalnoRen) //PS4/EMP3/MultiTrace
                {
                    vr.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(status.Substring(0, 4)), true);
                }
                else
                {
                    vr.Value = Capabilities.DACPotential.FromRaw((int)HexToDec(status.Substring(0, 4)), true);
                }
                if (method is ACVoltammetry)
                    cr.Value = Capabilities.ADCCurrent.FromRaw((int)HexToDec(status.Substring(4, 4)), false);//AC can be negative too
                else
                    cr.Value = Capabilities.ADCCurrent.FromRaw((int)HexToDec(status.Substring(4, 4)), true);
            }

            // Compensate for Iamp in an ac method
            if (method is ACVoltammetry acVoltMethod)
            {
                cr.Value *= acVoltMethod.factorACI;
            }

            if (Capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.offset)
            {
                //for offset emstat, substract measured off potential from potential output reading, but not for cyclic
                if (!(method is CyclicVoltammetry))
                {
                    vr.Value = method.BeginPotential - method.BiPotPotential * 2 + vr.Value;
                }
                else
                {
                    vr.Value -= method.BiPotPotential;
                }

                //detect overflow
                if (measureStep > 0 && !abortRequested && !eepromLoaded)
                {
                    if (Math.Abs(bipotCurrentScratch - vr.Value) > Capabilities.MaxPotential)
                    {
                        abortRequested = bipotCurrentScratch - vr.Value > 0;
                        eepromLoaded = bipotCurrentScratch - vr.Value < 0;
                    }
                }
                bipotCurrentScratch = vr.Value;
                if (eepromLoaded)
                {
                    vr.Value -= Capabilities.DACPotential.VRange * Capabilities.DACPotential.Gain;
                }
                else if (abortRequested)
                {
                    vr.Value += Capabilities.DACPotential.VRange * Capabilities.DACPotential.Gain;
                }
            }

            if (!method.MethodIsGalvanostatic && (method is DifferentialPulse || method is SquareWave))
            {
                long sign = HexToDec(status.Substring(8, 2));
                switch (sign)
                {
                    case 1:
                        cr.Value += Capabilities.ADCCurrent.VRange * Capabilities.ADCCurrent.Gain;
                        break;
                    case 255:
                        cr.Value -= Capabilities.ADCCurrent.VRange * Capabilities.ADCCurrent.Gain;
                        break;
                }
            }

            if (!method.MethodIsGalvanostatic)
            {
                cr.Value *= cr.CurrentRange.Factor;
            }

            long mode = HexToDec(status[10].ToString());

            vr.ReadingStatus = (ReadingStatus)((((mode & 1) == 1) ||
                ((OcpMeasurement || method.MethodIsGalvanostatic) && vr.Value > this.Capabilities.MaxPotential * 0.995)) ? 1 : 0);

            cr.ReadingStatus = ReadingStatus.OK;
            if ((mode & 2) == 2)
            {
                cr.ReadingStatus = ReadingStatus.Overload;
            }
            if ((mode & 4) == 4)
            {
                cr.ReadingStatus = ReadingStatus.Underload;
            }

            //extract auxiliary value
            int bpVal = (int)HexToDec(status.Substring(12, 4));
            CurrentReading bpCr = new CurrentReading();
            if (method.ExtraValueMsk == ExtraValueMask.BipotWE)
            {
                double auxValueCurrent = Capabilities.ADCBiPot.FromRaw(bpVal, true);
                bpCr = new CurrentReading(auxValueCurrent * method.BiPotCR.Factor,
                    method.BiPotCR, GetCurrentStatus(auxValueCurrent), TimingStatus.Unknown);
            }

            Status.EnumPretreatmentPhase enumPretreatmentPhase;
            int enumValue;
            int.TryParse(status[9].ToString(), out enumValue);
            enumPretreatmentPhase = (Status.EnumPretreatmentPhase)enumValue;

            //count the readings
            measureStep++;

            double timeOnCell_s = 0;

            Status machine = new Status(vr, cr, bpCr, bpVal, timeOnCell_s, enumPretreatmentPhase, this.Capabilities, null, double.NaN);
            return machine;
        }
        /// <summary>
        /// Decodes the 20-character payload of a 'T' status packet with one fixed layout and no
        /// method-specific branches. Potential is at 0–3, current at 4–7 scaled by the range digit
        /// at 11, flags at 10, phase at 9, auxiliary value at 12–15 and time at 16–19.
        /// </summary>
        internal Status ParseStatusPacket(string status)
        {
            // Create some default values for the machine
            CurrentReading cr = new CurrentReading();
            VoltageReading vr = new VoltageReading()
            {
                Range = new PotentialRange(PotentialRanges.pr1V),
                TimingStatus = TimingStatus.Unknown,
                ReadingStatus = ReadingStatus.Unknown
            };

            // update the range variable in the returned current reading
            cr.CurrentRange = this.GetCurrentRangeFromPackage(status);

            vr.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(status.Substring(0, 4)), true);
            double iVal = Capabilities.ADCCurrent.FromRaw((int)HexToDec(status.Substring(4, 4)), true);
            cr.Value = iVal * cr.CurrentRange.Factor;

            long mode = HexToDec(status[10].ToString());

            // Only flag bit 0 decides the potential status; there is no 99.5% limit check as there
            // is for measurements.
            vr.ReadingStatus = (ReadingStatus)(((mode & 1) == 1) ? 1 : 0);

            cr.ReadingStatus = ReadingStatus.OK;
            if ((mode & 2) == 2)
            {
                cr.ReadingStatus = ReadingStatus.Overload;
            }
            if ((mode & 4) == 4)
            {
                cr.ReadingStatus = ReadingStatus.Underload;
            }

            //extract auxiliary value
            int bpVal = (int)HexToDec(status.Substring(12, 4));
            CurrentReading bpCr = new CurrentReading();
            // The bipot current depends on the connection's IsBipotOn and BiPotCurrentRange rather
            // than on a method, since status packets arrive without one.
            if (IsBipotOn)
            {
                double auxValueCurrent = Capabilities.ADCBiPot.FromRaw(bpVal, true);
                bpCr = new CurrentReading(auxValueCurrent * BiPotCurrentRange.Factor,
                    BiPotCurrentRange, GetCurrentStatus(auxValueCurrent), TimingStatus.Unknown);
            }

            Status.EnumPretreatmentPhase enumPretreatmentPhase;
            int enumValue;
            int.TryParse(status[9].ToString(), out enumValue);
            enumPretreatmentPhase = (Status.EnumPretreatmentPhase)enumValue;

            // The hex word at offsets 16–19 is multiplied by the ADC current resolution and gain
            // to give the time on cell.
            double timeOnCell_s = HexToDec(status.Substring(16, 4)) * this.Capabilities.ADCCurrent.Resolution * this.Capabilities.ADCCurrent.Gain;

            Status machine = new Status(vr, cr, bpCr, bpVal, timeOnCell_s, enumPretreatmentPhase, this.Capabilities, null, double.NaN);
            return machine;
        }

        /// <summary>
        /// Helper converts a list of the same command, but with different arguments, from command strings to a list of ints
        /// </summary>
        /// <param name="command"></param>
        /// <param name="charsReceived"></param>
        /// <returns></returns>
        internal virtual List<int> ReadIntegerList(char command, int charsReceived)
        {
            // Pops consecutive packets of the command character plus charsReceived hex characters
            // and converts each one to an int. It stops at '*', which stays in the buffer, or at
            // anything else, including an empty buffer or an incomplete packet. For example, 'V'
            // with 4 and a buffer "V0010V00FF*" gives [16, 255].
            bool pFoundStarChar = false;
            List<int> values = new List<int>();
            string readString;
            while (!pFoundStarChar)
            {
                int incomingChar = GetBuffer().Peek();
                if (incomingChar == command && GetBuffer().CharsInBuffer > charsReceived)
                {
                    readString = GetBuffer().Pop(charsReceived + 1, 0).Substring(1);
                    // HexToDec returns a long. Convert.ToInt32 throws OverflowException when the
                    // value does not fit in an int.
                    values.Add(Convert.ToInt32(HexToDec(readString)));
                }
                else if (incomingChar == 42)
                { //star
                    break;
                }
                else
                {
                    pFoundStarChar = true;
                }
            }
            return values;
        }
        /// <summary>
        /// Never calls FillBuffer or awaits, so like the synchronous version it reads only
        /// characters already buffered.
        /// </summary>
        internal virtual async Task<List<int>> ReadIntegerListAsync(char command, int charsReceived)
        {
            bool pFoundStarChar = false;
            List<int> values = new List<int>();
            string readString;
            while (!pFoundStarChar)
            {
                int incomingChar = GetBuffer().Peek();
                if (incomingChar == command && GetBuffer().CharsInBuffer > charsReceived)
                {
                    readString = GetBuffer().Pop(charsReceived + 1, 0).Substring(1);
                    values.Add(Convert.ToInt32(HexToDec(readString)));
                }
                else if (incomingChar == 42)
                { //star
                    break;
                }
                else
                {
                    pFoundStarChar = true;
                }
            }
            return values;
        }

        /// <summary>
        /// Calls TryProcessMessage repeatedly until the method returns false, indicating that
        /// the buffer is empty.
        /// </summary>
        public virtual void ProcessData()
        {
            // Every true result from TryProcessMessage consumes at least one character, so the
            // loop ends when the buffer is empty or a status packet is incomplete. Apart from that
            // status case, no new input is read.
            while (TryProcessMessage(null))
            {
            }
        }
        public virtual async Task ProcessDataAsync()
        {
            while (await TryProcessMessageAsync(null))
            {
            }
        }

        public virtual DeviceSerial GetDeviceSerial()
        {
            // The serial is read once and cached in deviceSerial. NotSupportedException and
            // TimeoutException leave the field null, so a later call tries again. Any other
            // exception propagates to the caller.
            if (deviceSerial == null)
            {
                deviceSerial = new DeviceSerial();
                try
                {
                    deviceSerial = DeviceSerialHelperClass.ReadSerial(this);
                }
                catch (NotSupportedException)
                {
                    deviceSerial = null;
                }
                catch (TimeoutException)
                {
                    deviceSerial = null;
                }
            }
            return deviceSerial;
        }
        /// <summary>
        /// Same caching as GetDeviceSerial, with ReadSerialAsync awaited.
        /// </summary>
        public virtual async Task<DeviceSerial> GetDeviceSerialAsync()
        {
            if (deviceSerial == null)
            {
                deviceSerial = new DeviceSerial();
                try
                {
                    deviceSerial = await DeviceSerialHelperClass.ReadSerialAsync(this);
                }
                catch (NotSupportedException)
                {
                    deviceSerial = null;
                }
                catch (TimeoutException)
                {
                    deviceSerial = null;
                }
            }
            return deviceSerial;
        }

        /// <summary>
        /// Gets the cell type.
        /// </summary>
        /// <returns>0 = off, 1 = on.</returns>
        public virtual uint GetCellType()
        {
            // The base implementation always reports 0, meaning off.
            return 0;
        }
        public virtual async Task<uint> GetCellTypeAsync()
        {
            return 0;
        }

        /// <summary>
        /// Sets the cell type.
        /// </summary>
        /// <param name="ct">0 = off, 1 = on.</param>
        public virtual void SetCellType(uint ct)
        {
            // The base implementation accepts only 0, which changes nothing; any other value
            // throws.
            if (ct != 0)
            {
                throw new NotImplementedException();
            }

        }
        /// <summary>
        /// As an async method, it stores the NotImplementedException for a non-zero value in the
        /// returned Task instead of throwing at the call.
        /// </summary>
        public virtual async Task SetCellTypeAsync(uint ct)
        {
            if (ct != 0)
            {
                throw new NotImplementedException();
            }

        }
    }
}
