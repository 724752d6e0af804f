/*
 * Talks to the instrument over a text command protocol to read and write registers, query the
 * firmware commit, take single potential, current and analog-input readings, push mode, cell and
 * range settings, set the data rate and manage files in instrument storage. Each operation writes
 * one command string and then reads the reply that belongs to it, so a write and its read must
 * stay paired or later replies get out of step. A reply that starts with the error marker built
 * from "?" is turned into an exception, or into an empty string for the commit query. Most
 * operations come as a blocking method and an async twin; the twins send the same command but read
 * through ReadLineAsync with ReturnBuffer.BuffB. Storage queries, file lists and file downloads
 * read an acknowledgement line first and then one or more data lines. Mode, cell state, ranges,
 * PGStatMode, channel and bandwidth live in connection state that the script builders read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Devices;
using static CalnoRen.MethodScript;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;


namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        /// <summary>
        /// ORs sixteen bits into regfield from the first eight bytes of code, so code needs at
        /// least eight bytes, and bits already set in regfield are kept. Output bit k comes from
        /// code[(15 - k) / 2]: even k tests bit 1 of that byte and odd k tests bit 5. Each byte
        /// therefore feeds two adjacent output bits, and code[7] feeds the lowest pair while
        /// code[0] feeds bits 14 and 15. For example, code[7] = 0x22 has bits 1 and 5 set and turns
        /// on output bits 0 and 1 (0x0003).
        /// </summary>
        private static void ExtractBits(ref uint regfield, byte[] code)
        {
            // k runs 0..15. Integer division maps k = 0 and 1 to byte 7, k = 2 and 3 to byte 6,
            // and so on down to k = 14 and 15 at byte 0.
            for (int k = 0; k < 16; k++)
            {
                byte regindex = code[(15 - k) / 2];
                // (k + 1) % 2 == 1 holds for even k, so even output positions read bit 1 and odd
                // positions read bit 5.
                if ((k + 1) % 2 == 1)
                {
                    if ((regindex & (1 << 1)) == (1 << 1))
                        regfield |= (1U << k);
                }
                else
                {
                    if ((regindex & (1 << 5)) == (1 << 5))
                        regfield |= (1U << k);
                }
            }
        }

        #region Methodscript overrides 

        #region [Rf] Get FW Commit
        /// <summary>
        /// Sends a command to get the FirmWare commit hash from the connected instrument and returns the string version.
        /// </summary>
        public string GetFWCommitHash()
        {
            // Send command to get FW commit hash, send as string 
            WriteMessage(LineBreak + "Rf");
            // Reads the reply keyed to 'G' within the connection timeout, using the buffer that
            // GetBuffer returns.
            string recStr = ReadResponseWithTimeout('G', '\n', (long)_timeOutInMilliSeconds, true, (Buffer)GetBuffer(), false);

            // An error reply yields an empty string instead of an exception, so callers must treat
            // an empty result as "no hash available".
            if (recStr.StartsWith("?".HashtagToAscii())) return string.Empty;

            return recStr;
        }
        /// <summary>
        /// Asynchronously sends a command to get the FirmWare commit hash from the connected instrument and returns the string version.
        /// </summary>
        public async Task<string> GetFWCommitHashAsync()
        {
            // Send command to get FW commit hash, send as string 
            await WriteMessageAsync(LineBreak + "Rf");
            // The async path reads through ReadLineAsync with BuffB as the previous buffer,
            // instead of the buffer the blocking twin uses.
            string recStr = await ReadLineAsync('G', Buffer: null, PrevBuffer: ReturnBuffer.BuffB);

            if (recStr.StartsWith("?".HashtagToAscii()))
                return string.Empty;

            return recStr;
        }
        #endregion
        #region set reg 


        /// <summary>
        /// Set a device register with bytecode (MSBF encoding).
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <param name="code">The bytecode.</param>
        /// 
        public void SetReg(byte reg, byte[] code, long timeout = -1)
        {
            // Command layout is LineBreak, 'w', the register as two uppercase hex digits, the
            // payload hex from ToHex, then NewLine. Register 10 is written as "0A".
            string cmd = LineBreak + "w" + reg.ToString("X2") + ClientConnection.ToHex(code) + NewLine;

            WriteMessage(cmd);
            // A timeout of -1 means "use the connection default". Any other value is passed
            // through unchanged.
            string recStr = ReadLine('\n', timeout != -1 ? timeout : _timeOutInMilliSeconds, true, null);

            // The instrument acknowledges a write with a bare LineBreak. Anything else, including
            // an error reply, raises an IOException that carries the received text.
            if (recStr != LineBreak)
            {
                throw new System.IO.IOException("Set register error: got " + recStr);
            }
        }
        /// <summary>
        /// Asynchronously sets a device register with bytecode (MSBF encoding).
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <param name="code">The bytecode.</param>
        public async Task SetRegAsync(byte reg, byte[] code, long timeout = -1)
        {
            // Same command layout as the blocking byte-array overload, so both paths produce
            // identical bytes on the wire.
            string cmd = LineBreak + "w" + reg.ToString("X2") + ClientConnection.ToHex(code) + NewLine;

            await WriteMessageAsync(cmd);
            // The async read takes its timeout as DefTimeOut, with the same -1 default rule as the
            // blocking overload.
            string recStr = await ReadLineAsync('\n', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: timeout != -1 ? timeout : _timeOutInMilliSeconds);

            if (recStr != LineBreak)
            {
                throw new System.IO.IOException("Set register error: got " + recStr);
            }
        }

        /// <summary>
        /// Set a device register with 2-byte code.
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <param name="code">The bytecode.</param>
        public void SetReg(byte reg, ushort code, long timeout = -1)
        {
            // X4 pads the value to exactly four hex digits. Register 0x0A with code 0x1F is sent
            // as "w0A001F".
            string cmd = LineBreak + "w" + reg.ToString("X2") + code.ToString("X4") + NewLine;

            WriteMessage(cmd);
            string recStr = ReadLine('\n', timeout != -1 ? timeout : _timeOutInMilliSeconds, true, null);

            if (recStr != LineBreak)
            {
                throw new System.IO.IOException("Set register error: got " + recStr);
            }
        }
        /// <summary>
        /// Asynchronously sets a device register with 2-byte code.
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <param name="code">The bytecode.</param>
        public async Task SetRegAsync(byte reg, ushort code, long timeout = -1)
        {
            // Payload is always four hex digits, matching the blocking ushort overload.
            string cmd = LineBreak + "w" + reg.ToString("X2") + code.ToString("X4") + NewLine;

            await WriteMessageAsync(cmd);
            string recStr = await ReadLineAsync('\n', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: timeout != -1 ? timeout : _timeOutInMilliSeconds);

            if (recStr != LineBreak)
            {
                throw new System.IO.IOException("Set register error: got " + recStr);
            }
        }

        /// <summary>
        /// Set a device register with 4-byte code
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <param name="code">The bytecode.</param>
        public void SetReg(byte reg, uint code, long timeout = -1)
        {
            // X8 pads to eight hex digits: 0x1234 becomes "00001234".
            string cmd = LineBreak + "w" + reg.ToString("X2") + code.ToString("X8") + NewLine;

            WriteMessage(cmd);
            string recStr = ReadLine('\n', timeout != -1 ? timeout : _timeOutInMilliSeconds, true, null);

            if (recStr != LineBreak)
            {
                throw new System.IO.IOException("Set register error: got " + recStr);
            }
        }

        /// <summary>
        /// Asynchronously sets a device register with 4-byte code.
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <param name="code">The bytecode.</param>
        public async Task SetRegAsync(byte reg, uint code, long timeout = -1)
        {
            // Payload is always eight hex digits, matching the blocking uint overload.
            string cmd = LineBreak + "w" + reg.ToString("X2") + code.ToString("X8") + NewLine;

            await WriteMessageAsync(cmd);
            string recStr = await ReadLineAsync('\n', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: timeout != -1 ? timeout : _timeOutInMilliSeconds);

            if (recStr != LineBreak)
            {
                throw new System.IO.IOException("Set register error: got " + recStr);
            }
        }

        /// <summary>
        /// Set a device register with 8-byte code.
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <param name="code">The bytecode.</param>
        public void SetReg(byte reg, ulong code, long timeout = -1)
        {
            // X16 pads to sixteen hex digits, covering the full 64-bit value.
            string cmd = LineBreak + "w" + reg.ToString("X2") + code.ToString("X16") + NewLine;

            WriteMessage(cmd);
            string recStr = ReadLine('\n', timeout != -1 ? timeout : _timeOutInMilliSeconds, true, null);

            if (recStr != LineBreak)
            {
                throw new System.IO.IOException("Set register error: got " + recStr);
            }
        }

        /// <summary>
        /// Asynchronously sets a device register with 8-byte code.
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <param name="code">The bytecode.</param>
        public async Task SetRegAsync(byte reg, ulong code, long timeout = -1)
        {
            // Payload is always sixteen hex digits, matching the blocking ulong overload.
            string cmd = LineBreak + "w" + reg.ToString("X2") + code.ToString("X16") + NewLine;

            await WriteMessageAsync(cmd);
            string recStr = await ReadLineAsync('\n', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: timeout != -1 ? timeout : _timeOutInMilliSeconds);

            if (recStr != LineBreak)
            {
                throw new System.IO.IOException("Set register error: got " + recStr);
            }
        }



        #endregion 

        #region get reg 

        /// <summary>
        /// Gets the value of a device register (as byte array).
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <returns>The register value as byte array.</returns>
        public byte[] GetReg(byte reg)
        {
            // Read command: LineBreak, 'r', the register as two hex digits, then NewLine. Register
            // 5 is sent as "r05".
            string cmd = LineBreak + "r" + reg.ToString("X2") + NewLine;

            WriteMessage(cmd);
            // An empty or null result is taken to mean the instrument never answered and is raised
            // as a TimeoutException.
            string recStr = ReadResponseWithTimeout('G', '\n', (long)_timeOutInMilliSeconds, false, null, true);

            if (string.IsNullOrEmpty(recStr))
            {
                throw new TimeoutException("Instrument did not respond to GetReg command");
            }
            //in case of read during measurements, client doesn't respond with '!0A'
            if (recStr.StartsWith("?03"))
            {
                // give the client some time to receive our changes.
                System.Threading.Thread.Sleep(55);

                // The "?03" test runs before the general error-marker test, so this case gets its
                // own NotSupportedException type that callers can catch separately.
                throw new NotSupportedException("Register cannot be read during measurements");
            }
            else if (recStr.StartsWith("?".HashtagToAscii()))
            {
                System.Threading.Thread.Sleep(55);
                // Other error replies pause 55 ms, as in the "?03" branch, before throwing with
                // the raw reply text.
                throw new System.Exception("Error reading register: " + recStr);
            }

            // On success the reply text is converted from hex into the returned byte array.
            byte[] reading = ClientConnection.FromHex(recStr);
            return reading;
        }
        /// <summary>
        /// Asynchronously gets the value of a device register (as byte array).
        /// </summary>
        /// <param name="reg">The register number.</param>
        /// <returns>The register value as byte array.</returns>
        public async Task<byte[]> GetRegAsync(byte reg)
        {
            string cmd = LineBreak + "r" + reg.ToString("X2") + NewLine;

            await WriteMessageAsync(cmd);
            // Reads the 'G'-keyed reply with the connection timeout. The checks that follow match
            // the blocking version case for case.
            string recStr = await ReadLineAsync('G', '\n', (long)_timeOutInMilliSeconds, null, ReturnBuffer.BuffB);

            if (string.IsNullOrEmpty(recStr))
            {
                throw new TimeoutException("Instrument did not respond to GetReg command");
            }
            //in case of read during measurements, client doesn't respond with '!0A'
            if (recStr.StartsWith("?03"))
            {
                // give the client some time to receive our changes.
                System.Threading.Thread.Sleep(55);

                // Thread.Sleep blocks the calling thread for 55 ms even on this async path.
                throw new NotSupportedException("Register cannot be read during measurements");
            }
            else if (recStr.StartsWith("?".HashtagToAscii()))
            {
                System.Threading.Thread.Sleep(55);
                // Same pause-then-throw handling as the blocking version for any other error
                // reply.
                throw new System.Exception("Error reading register: " + recStr);
            }

            // Hex reply text becomes the register bytes.
            byte[] reading = FromHex(recStr);
            return reading;
        }

        #endregion

        internal override async Task<long> ReadRawAdcAsync(int num)
        {
            long reading = await Task.FromResult(0);


            return reading;
        }

        protected override float ReadADChannelPotential(int num)
        {

            // Builds a script that asks for the working-versus-reference potential. It runs with
            // five times the connection timeout and a second argument of twice the timeout.
            var s = new PotentialMeasureScript(DeviceCapabilities, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE);
            var response = StartGetterMethodScript(s.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // Substring(1, Length - 2) drops the first and last character of the reply, so "XabcY"
            // becomes "abc". A reply shorter than two characters makes Substring throw. The
            // trimmed text is passed as a one-element array and the parsed reading is returned as
            // float.
            TryReadWorkingElectrodePotential(new string[] { response.Substring(1, response.Length - 2) }, out VoltageReading reading, ReadingStatus.Unknown, 1);
            return (float)reading.Value;
        }

        protected async override Task<float> ReadADChannelPotentialAsync(int num)
        {
            // Same script and timeouts as the blocking version.
            var s = new PotentialMeasureScript(DeviceCapabilities, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE);
            var response = await StartGetterMethodScriptAsync(s.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // Same one-character trim on each end before parsing.
            TryReadWorkingElectrodePotential(new string[] { response.Substring(1, response.Length - 2) }, out VoltageReading reading, ReadingStatus.Unknown, 1);
            return (float)reading.Value;
        }

        public override float ReadAnalogInput(int ain = 0)
        {
            // The analog input index ain is passed into the script and again to TryReadAuxValue,
            // so both must refer to the same input.
            var s = new AnalogInputScript(DeviceCapabilities, ain);
            var response = StartGetterMethodScript(s.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // Reply is trimmed by one character at each end, like the potential readers, and
            // parsed as an auxiliary value.
            TryReadAuxValue(new string[] { response.Substring(1, response.Length - 2) }, out GenericValue reading, ain);
            return (float)reading.Value;
        }

        public async override Task<float> ReadAnalogInputAsync(int ain = 0)
        {
            // Same script, timeouts and ain handling as the blocking version.
            var s = new AnalogInputScript(DeviceCapabilities, ain);
            var response = await StartGetterMethodScriptAsync(s.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // The async twin parses the trimmed reply the same way.
            TryReadAuxValue(new string[] { response.Substring(1, response.Length - 2) }, out GenericValue reading, ain);
            return (float)reading.Value;
        }

        protected override float ReadADChannelCurrent(int channel)
        {
            // Builds a current-measurement script that runs with the same timeout multiples as the
            // potential readers.
            var s = new MeasureCurrentScript(DeviceCapabilities);
            var response = StartGetterMethodScript(s.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // Returns ValueInRange of the parsed reading, not its Value, converted to float.
            ReadCurrentById(new string[] { response.Substring(1, response.Length - 2) }, out CurrentReading reading, ReadingStatus.Unknown, 1);
            return (float)reading.ValueInRange;
        }

        protected async override Task<float> ReadADChannelCurrentAsync(int channel)
        {
            // Same script and timeouts as the blocking current reader.
            var s = new MeasureCurrentScript(DeviceCapabilities);
            var response = await StartGetterMethodScriptAsync(s.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // ValueInRange is returned here too.
            ReadCurrentById(new string[] { response.Substring(1, response.Length - 2) }, out CurrentReading reading, ReadingStatus.Unknown, 1);
            return (float)reading.ValueInRange;
        }
         


        internal override EnumMode GetActiveMode()
        {
            var mode = base.GetActiveMode();
            return mode;
        }

        internal override void SetActiveMode(EnumMode mode)
        {
            // The old mode is captured before the base class changes it, so the comparison below
            // detects a real switch.
            var oldmode = GetActiveMode();
            base.SetActiveMode(mode);
            if (oldmode != GetActiveMode())
            {
                // Switching into Potentiometric forces PGStatMode to InputBoost. Setting the mode
                // it already has changes nothing.
                if (GetActiveMode() == EnumMode.Potentiometric)
                    PGStatMode = PGStatModes.InputBoost;
                else if (PGStatMode == PGStatModes.GalvanoStatic)
                    PGStatMode = PGStatModes.GalvanoStatic;
            }
        }

        #region Send Awesome! :) 

       

        #region Send set configuration
        public override void SendModeCellStateRanges(EnumMode mode, bool cellOn, CurrentRange cr, PotentialRange pr = null)
        {
            // The helper updates stored mode, cell and range state as it builds the script, so
            // that state has already changed by the time the script is sent.
            MethodScript ms = GetModeCellStateRangesScript(mode, cellOn, cr, pr);
            StartSetterMethodScript(ms.ToString(), _timeOutInMilliSeconds);
        }

        public override Task SendModeCellStateRangesAsync(EnumMode mode, bool cellOn, CurrentRange cr, PotentialRange pr = null)
        {
            MethodScript ms = GetModeCellStateRangesScript(mode, cellOn, cr, pr);
            // Returns the send task directly. Its state changes happen synchronously, before the
            // task is returned.
            Task runTask = StartSetterMethodScriptAsync(ms.ToString(), _timeOutInMilliSeconds);
            return runTask;
        }

        // Helper function for sending mode & cell state & current ranges
        protected MethodScript GetModeCellStateRangesScript(EnumMode mode, bool cellOn, CurrentRange cr, PotentialRange pr = null)
        {
            // Each change flag is computed before the matching setter runs. Reordering these lines
            // would always compare against the new value and hide every change.
            bool modeChange = GetActiveMode() != mode;
            SetActiveMode(mode);
            bool cellUpdate = IsCellOn != cellOn;
            IsCellOn = cellOn;
            bool currentRangeUpdate = cr != GetCurrentRange();
            SetCurrentRange(cr);
            // A null pr keeps the currently stored potential range.
            SetPotentialRange(pr ?? GetPotentialRange());
            MethodScript ms;
            if (modeChange)
            {
                // A mode change sends the full PGStatScript built from all stored settings. The
                // current is LastCurrentSet * Factor * 1e-6, so LastCurrentSet 0.5 with Factor
                // 1000 gives 5e-4.
                ms = new PGStatScript(DeviceCapabilities, PGStatMode, IsCellOn, GetCurrentRange(), GetPotentialRange(), LastPotentialSet,
                    LastCurrentSet * GetCurrentRange().Factor * 1e-6f, Bandwidth, PGStatChannel, IsBipotOn, BiPotMode, BiPotCurrentRange, GetBipotPotentialValue());
            }
            else if (!cellUpdate)
            {
                // Same mode and same cell state: only the ranges are sent. In Potentiometric mode
                // the stored potential range is used instead of pr.
                ms = new SetCellRangesScript(DeviceCapabilities, PGStatMode, cr, GetActiveMode() != EnumMode.Potentiometric ? pr : GetPotentialRange());
            }
            else
            {
                // Same mode but a new cell state: cell state and ranges are sent together, with
                // the same potential-range rule.
                ms = new SetCellStateRangesScript(DeviceCapabilities, PGStatMode, IsCellOn, cr, GetActiveMode() != EnumMode.Potentiometric ? pr : GetPotentialRange());
            }
            
            // Runs only in Galvanostatic mode, without a mode change, and when the current range
            // changed. It re-sends LastCurrentSet scaled by the new range factor, because the
            // stored value is relative to the range. The cast requires the script built above to
            // be a CustomMethodScript.
            if (!modeChange && GetActiveMode() == EnumMode.Galvanostatic && currentRangeUpdate)
            {
                ms = CustomMethodScript.Merge((CustomMethodScript)ms, new CurrentSetScript(DeviceCapabilities, (float)LastCurrentSet * GetCurrentRange().Factor * 1e-6f)); 
            }

            return ms;
        }

        public void SetPGStatMode(PGStatModes mode)
        {
            // The new mode is stored first, so the ApplyCellSettings call that follows sends it.
            PGStatMode = mode;
            ApplyCellSettings();
        }

        public Task SetPGStatModeAsync(PGStatModes mode)
        {
            // The mode is stored synchronously, before the returned task runs.
            PGStatMode = mode;
            return ApplyCellSettingsAsync();
        }

        public void SetBandwidth(float bandwidth)
        {
            // Uses a fixed 500 ms timeout rather than the connection timeout.
            var script = new SetBandwidthScript(DeviceCapabilities, bandwidth);
            StartSetterMethodScript(script.ToString(), 500);
            // Bandwidth is stored only after the script call returns, so if that call throws, the
            // stored value stays as it was.
            Bandwidth = bandwidth;
        }

        public void SetPGStatChannel(int channel)
        {
            // The integer is mapped to a channel through the device capabilities before it is
            // stored and applied.
            PGStatChannel = DeviceCapabilities.GetPGStatChannel(channel);
            ApplyCellSettings();
        }

        public Task SetPGStatChannelAsync(int channel)
        {
            // Same mapping as the blocking overload, then the async apply.
            PGStatChannel = DeviceCapabilities.GetPGStatChannel(channel);
            return ApplyCellSettingsAsync();
        }

         

        public void SetPGStatChannel(PotentionstatChannels channel)
        {
            // Stores the channel as given, with no capability mapping, then applies the cell
            // settings.
            PGStatChannel = channel;
            ApplyCellSettings();
        }

        public Task SetPGStatChannelAsync(PotentionstatChannels channel)
        {
            // Stores the channel and returns the apply task.
            PGStatChannel = channel;
            return ApplyCellSettingsAsync();
        }
        #endregion

        public override async Task SetModeAsync(uint value)
        {
            await Task.FromResult(0);
        }

        public override async Task<uint> GetModeAsync()
        {
            await Task.FromResult(0);
            return 0;
        }

        public override async Task SetSineFreqAsync(float p)
        {
            await Task.FromResult(0);
        }

        public override async Task SetMDACAsync(float fac)
        {
            await Task.FromResult(0);
        }
        #region Sets 
        public override void SetDataRateSpeed(ulong decValue)
        {
            // X8 sets a minimum of eight hex digits, and values above 32 bits produce more. 230400
            // becomes "00038400", so the command is "U270000038400\n".
            string hexValue = decValue.ToString("X8");
            string sndCmd = "U2700" + hexValue + "\n";
            WriteMessage(sndCmd);
            // The 'S' reply is read with twice the timeout to consume it, but its content is not
            // checked.
            string ret = ReadResponseWithTimeout('S', '\n', (long)(_timeOutInMilliSeconds * 2), true, null, true);
        }

        public override async Task SetDataRateSpeedAsync(ulong decValue)
        {
            string hexValue = decValue.ToString("X8");
            string sndCmd = "U2700" + hexValue + "\n";
            await WriteMessageAsync(sndCmd);
            // Reads the 'S' reply with twice the timeout, and its content goes unchecked here as
            // well.
            string ret = await ReadLineAsync('S', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: (long)(_timeOutInMilliSeconds * 2));
            // Waits a further 500 ms after the reply before the task completes.
            await Task.Delay(500);
        }

        private string QueryStorageInfo()
        {
            // Throws before any I/O when the capabilities report no storage.
            string ret;
            // Check if device has storage
            if (Capabilities.SupportsStorage == false)
                throw new Exception(NoStorageAvailable);

            WriteMessage("Gf");
            // Acknowledgement read with a timeout of at least 60 s, longer if the connection
            // timeout is larger.
            ret = ReadResponseWithTimeout('f', '\n', (long)Math.Max(_timeOutInMilliSeconds, 60000), true, null, true);
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                // Pauses 50 ms before raising an error reply.
                System.Threading.Thread.Sleep((int)50);
                throw new System.Exception("Error getting data from instrument: " + ret);
            }

            // The storage figures arrive on the line after the acknowledgement. This second read
            // must follow the first.
            ret = ReadLine('\n', (long)Math.Max(_timeOutInMilliSeconds, 60000), true, null);
            return ret;
        }

        private async Task<string> QueryStorageInfoAsync()
        {
            string ret;
            // Check if device has storage
            if (Capabilities.SupportsStorage == false)
                throw new Exception(NoStorageAvailable);

            await WriteMessageAsync("Gf");
            // Same acknowledgement read and 60 s minimum timeout as the blocking query.
            ret = await ReadLineAsync('f', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: (long)Math.Max(_timeOutInMilliSeconds, 60000));
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                await Task.Delay((int)50);
                throw new System.Exception("Error getting data from instrument: " + ret);
            }

            // The second line, read with the same minimum timeout, carries the storage data.
            ret = await ReadLineAsync('\n', ReturnBuffer.BuffB, (long)Math.Max(_timeOutInMilliSeconds, 60000));
            return ret;
        }

        public override uint GetDeviceFree()
        {
            string ret = QueryStorageInfo();
            // The storage line is split on the capabilities' response delimiter, used as a regex
            // pattern.
            var disk = Regex.Split(ret, CalnoRen.Devices.MethodScriptDeviceCapabilities.ResponseDelimiter);
            // Field index 2 holds the free figure. With fewer than three fields it is null and
            // uint.Parse throws.
            var free = disk.ElementAtOrDefault(2);
            var freeBytes = Convert.ToUInt32(uint.Parse(free));
            return freeBytes;
        }

        public override async Task<uint> GetDeviceFreeAsync()
        {
            string ret = await QueryStorageInfoAsync();
            // Same split as the blocking version.
            var disk = Regex.Split(ret, CalnoRen.Devices.MethodScriptDeviceCapabilities.ResponseDelimiter);
            // Field index 2 again, with the same null-to-exception behaviour.
            var free = disk.ElementAtOrDefault(2);
            var freeBytes = Convert.ToUInt32(uint.Parse(free));
            return freeBytes;
        }

        public override uint GetDeviceSize()
        {
            var ret = QueryStorageInfo();
            var disk = Regex.Split(ret, CalnoRen.Devices.MethodScriptDeviceCapabilities.ResponseDelimiter);
            // Field index 3 holds the size figure. With fewer than four fields, parsing throws.
            var blocks = disk.ElementAtOrDefault(3);
            uint deviceSize = Convert.ToUInt32(uint.Parse(blocks));
            return deviceSize;
        }

        public override async Task<uint> GetDeviceSizeAsync()
        {
            var ret = await QueryStorageInfoAsync();
            var disk = Regex.Split(ret, CalnoRen.Devices.MethodScriptDeviceCapabilities.ResponseDelimiter);
            // Same field index 3 as the blocking version.
            var blocks = disk.ElementAtOrDefault(3);
            uint deviceSize = Convert.ToUInt32(uint.Parse(blocks));
            return deviceSize;
        }

        public override void ClearDeviceFiles()
        {
            // The blocking path writes "Gr" straight to Device with no NewLine appended. The async
            // twin uses WriteMessageAsync.
            Device.Write("Gr");
            // Clearing is given at least 300 s to acknowledge.
            string ret = ReadResponseWithTimeout('f', '\n', (long)Math.Max(_timeOutInMilliSeconds, 300000), true, null, true);
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                System.Threading.Thread.Sleep((int)50);
                throw new System.Exception("Error clearing files on instrument: " + ret);
            }
        }

        public override async Task ClearDeviceFilesAsync()
        {
            await WriteMessageAsync("Gr");
            // Same 300 s minimum wait for the 'f' acknowledgement.
            string ret = await ReadLineAsync('f', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: (long)Math.Max(_timeOutInMilliSeconds, 300000));
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                // Waits 50 ms without blocking before raising an error reply.
                await Task.Delay((int)50);
                throw new System.Exception("Error clearing files on instrument: " + ret);
            }
        }

        public override List<DeviceFile> GetDeviceFiles(string dir)
        {
            List<DeviceFile> files = new List<DeviceFile>();

            // The dir parameter is only used in this command. It is overwritten later as each line
            // is parsed.
            WriteMessage("Gl" + dir + NewLine);
            string ret = this.ReadResponseWithTimeout('f', '\n', (long)System.Math.Max(_timeOutInMilliSeconds, 60000), true, null, true);
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                System.Threading.Thread.Sleep((int)50);
                throw new System.Exception("Error getting file list from instrument: " + ret + " - " + dir);
            }

            // Entry lines are read with a 300 s minimum timeout, and an empty or null line ends
            // the list.
            string str = ReadLine('\n', (long)System.Math.Max(_timeOutInMilliSeconds, 300000), true, null);
            while (!string.IsNullOrEmpty(str))
            {
                // The path is the text after the last ';'. The directory is everything before its
                // last '/', and is empty when the '/' is missing or first. "12;data/run1.txt"
                // gives dir "data".
                string filePath = str.Split(';').Last<string>();
                dir = filePath.LastIndexOf('/') > 0 ? filePath.Substring(0, filePath.LastIndexOf('/')) : string.Empty;
                // Replaces the full path inside the line with just its name, so "12;data/run1.txt"
                // becomes "12;run1.txt". Replace affects every occurrence of the path in the line.
                string filename = str.Replace(filePath, filePath.Substring(filePath.LastIndexOf('/') + 1, filePath.Length - filePath.LastIndexOf('/') - 1));
                DeviceFile file = new DeviceFile(dir, filename, 0, true);
                files.Add(file);

                str = ReadLine('\n', (long)System.Math.Max(_timeOutInMilliSeconds, 300000), true, null);
            }

            return files;
        }

        public override async Task<List<DeviceFile>> GetDeviceFilesAsync(string dir)
        {
            List<DeviceFile> files = new List<DeviceFile>();

            await WriteMessageAsync("Gl" + dir + NewLine);
            string ret = await this.ReadLineAsync('f', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: (long)System.Math.Max(_timeOutInMilliSeconds, 60000));
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                await Task.Delay((int)50);
                throw new System.Exception("Error getting file list from instrument: " + ret + " - " + dir);
            }

            // Entry lines follow the acknowledgement until an empty line.
            string str = await ReadLineAsync('\n', ReturnBuffer.BuffB, (long)System.Math.Max(_timeOutInMilliSeconds, 300000));
            while (!string.IsNullOrEmpty(str))
            {
                // Path, directory and name are split exactly as in the blocking version.
                string filePath = str.Split(';').Last<string>();
                dir = filePath.LastIndexOf('/') > 0 ? filePath.Substring(0, filePath.LastIndexOf('/')) : string.Empty;
                string filename = str.Replace(filePath, filePath.Substring(filePath.LastIndexOf('/') + 1, filePath.Length - filePath.LastIndexOf('/') - 1));
                DeviceFile file = new DeviceFile(dir, filename, 0, true);
                files.Add(file);

                str = await ReadLineAsync('\n', ReturnBuffer.BuffB, (long)System.Math.Max(_timeOutInMilliSeconds, 300000));
            }

            return files;
        }

        public override DeviceFile GetDeviceFile(string filePath)
        {
            DeviceFile file = null;
            // The file is requested by path. The 'f' acknowledgement comes first, then the content
            // lines.
            WriteMessage("Gd" + filePath + NewLine);
            string ret = this.ReadResponseWithTimeout('f', '\n', (long)System.Math.Max(_timeOutInMilliSeconds, 60000), true, null, true);
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                System.Threading.Thread.Sleep((int)50);
                throw new System.Exception("Error getting file list from instrument: " + ret + " - " + filePath);
            }

            StringBuilder sb = new StringBuilder();
            string str;
            while (true)
            {
                str = ReadLine('\n', (long)System.Math.Max(_timeOutInMilliSeconds, 300000), true, null);

                //last characters in transmission may be \u001c
                if (str.Contains('\u001C'))
                {
                    string[] text = str.Split('\u001C');

                    sb.Append(text[0]);

                    if (text.Length == 2 && text[1].StartsWith("?".HashtagToAscii()))
                    {
                        System.Threading.Thread.Sleep((int)50);
                        throw new System.Exception("Error getting file list from instrument: " + ret + " - " + filePath + " - \u001C");
                    }
                    break;
                }
                else
                {
                    // Ordinary lines get NewLine added back, because ReadLine removed the
                    // separator.
                    sb.Append(str + NewLine);
                }
            }
            // The file is built from the requested path with size 0, and its content is the joined
            // text.
            file = new DeviceFile(filePath, 0);
            file.Content = sb.ToString();
            return file;
        }

        public override async Task<DeviceFile> GetDeviceFileAsync(string filePath)
        {
            DeviceFile file = null;
            await WriteMessageAsync("Gd" + filePath + NewLine);
            string ret = await ReadLineAsync('f', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: (long)System.Math.Max(_timeOutInMilliSeconds, 60000));
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                await Task.Delay( (int)50);
                throw new System.Exception("Error getting file list from instrument: " + ret + " - " + filePath);
            }

            StringBuilder sb = new StringBuilder();
            string str;
            while (true)
            {
                str = await ReadLineAsync('\n', ReturnBuffer.BuffB, (long)System.Math.Max(_timeOutInMilliSeconds, 300000));
                //last characters in transmission may be \u001c
                if (str.Contains('\u001C'))
                {
                    string[] text = str.Split('\u001C');
                    sb.Append(text[0]);

                    if (text.Length == 2 && text[1].StartsWith("?".HashtagToAscii()))
                    {
                        await Task.Delay((int)50);
                        throw new System.Exception("Error getting file list from instrument: " + ret + " - " + filePath + " - \u001C");
                    }
                    break; // End of transmission 
                }
                else
                {
                    // NewLine is restored after every ordinary line.
                    sb.Append(str + NewLine);
                }
            }
            // Size 0 is passed and the text becomes Content.
            file = new DeviceFile(filePath, 0);
            file.Content = sb.ToString();
            return file;
        }

        public override void DeleteDeviceFile(string filePath)
        {
            // Does nothing when 'f' is not listed among the supported commands.
            if (!Capabilities.SupportedCommands.Contains('f')) return; //command not supported on older firmware

            WriteMessage("Ge" + filePath + NewLine);

            // Deletion is given at least 300 s to acknowledge.
            string ret = this.ReadResponseWithTimeout('f', '\n', (long)System.Math.Max(_timeOutInMilliSeconds, 300000), true, null, true);
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                System.Threading.Thread.Sleep((int)50);
                throw new System.Exception("Error getting file list from instrument: " + ret + " - " + filePath);
            }
        }

        public override async Task DeleteDeviceFileAsync(string filePath)
        {
            await WriteMessageAsync("Ge" + filePath + NewLine);

            // Waits at least 300 s for the 'f' acknowledgement of the delete.
            string ret = await ReadLineAsync('f', Buffer: null, PrevBuffer: ReturnBuffer.BuffB, DefTimeOut: (long)System.Math.Max(_timeOutInMilliSeconds, 300000));
            if (ret.StartsWith("?".HashtagToAscii()))
            {
                await Task.Delay((int)50);
                throw new System.Exception("Error deleting file on instrument: " + ret + " - " + filePath);
            }
        }
        #endregion 
        #endregion (that is very much)
        #endregion
    }



}
