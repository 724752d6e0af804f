using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using CalnoRen.Comm;

namespace CalnoRen.Devices
{
    /// <summary>
    /// A transport to an instrument (serial port, socket, USB, Bluetooth ...). Subclasses supply
    /// Open/Close/Read/Write; the async forms run the blocking ones unless a subclass overrides
    /// them or their Internal hooks.
    /// </summary>
    public abstract class Device
    {
        /// <summary>Size of the receive buffers used by the transports.</summary>
        public const int BufferSize = 1 << 16;

        /// <summary>Set by Close, cleared by Open; failures after a close are not rethrown.</summary>
        protected bool _isClosed = true;

        protected Device() { }

        public DeviceProtocol DeviceProtocol { get; set; }

        /// <summary>Delay in ms between outgoing messages this transport needs.</summary>
        public int OutgoingMessageDelay { get; set; }

        /// <summary>Highest data rate (bytes/s) the transport takes; 0 for no limit.</summary>
        public int MaxIncomingRate { get; set; }

        /// <summary>Shortest sampling interval in ms the transport can stream; 0 for no limit.</summary>
        public float MaxSamplingRateMS { get; set; }

        public string ShortName { get; set; } = string.Empty;

        public bool InDownloadMode { get; protected set; }

        public abstract void Open();
        public virtual void Open(int baudrate) => Open();
        public virtual Task OpenAsync() => OpenAsyncInternal();
        public virtual Task OpenAsync(int baudrate) => OpenAsyncInternal(baudrate);
        protected virtual Task OpenAsyncInternal() => Task.Run(() => Open());
        protected virtual Task OpenAsyncInternal(int baudrate) => Task.Run(() => Open(baudrate));

        public abstract void Close();
        public virtual Task CloseAsync() => CloseAsyncInternal();
        protected virtual Task CloseAsyncInternal() => Task.Run(() => Close());

        public abstract string Read();
        public virtual Task<string> ReadAsync() => ReadAsyncInternal();
        protected virtual Task<string> ReadAsyncInternal() => Task.Run(() => Read());

        public abstract void Write(string s);
        public virtual void Write(string s, int delayBetweenBlocks) => Write(s);
        public virtual Task WriteAsync(string s) => WriteAsyncInternal(s);
        public virtual Task WriteAsync(string s, int delayBetweenBlocks) => WriteAsync(s);
        protected virtual Task WriteAsyncInternal(string s) => Task.Run(() => Write(s));

        /// <summary>Reads and drops whatever is waiting.</summary>
        public virtual void ClearBuffer()
        {
            while (!string.IsNullOrEmpty(Read())) { }
        }

        public virtual async Task ClearBufferAsync()
        {
            while (!string.IsNullOrEmpty(await ReadAsync().ConfigureAwait(false))) { }
        }

        public virtual int Baudrate => 0;
        public virtual bool SupportsDownloading => false;
        public virtual bool IsWireless => false;
        public virtual bool IsProgramPortOnly => false;

        public virtual void EnterDownloadMode() { }
        public virtual void LeaveDownloadMode() { }

        public virtual FirmwareUploader GetFirmwareUploader()
        {
            throw new NotSupportedException("This device does not support firmware uploads.");
        }

        /// <summary>Prepares the transport for a connection (opens it unless the caller already has).</summary>
        public virtual Task InitAsync() => _isClosed ? OpenAsync() : Task.CompletedTask;

        public virtual void Reconnect(int timeout = -1)
        {
            Close();
            Open();
        }

        public virtual async Task ReconnectAsync(int timeout = -1)
        {
            await CloseAsync().ConfigureAwait(false);
            await OpenAsync().ConfigureAwait(false);
        }

        /// <summary>Licences the transport itself carries (none unless a subclass reads them).</summary>
        public virtual DeviceLicenseInfo GetLicenseInfo() => default;

        /// <summary>Puts the transport in the settings of normal operation.</summary>
        public virtual void SetNormalModeSettings(enumDeviceType deviceType)
        {
            if (InDownloadMode)
                LeaveDownloadMode();
            InDownloadMode = false;
        }

        /// <summary>Puts the transport in the settings a bootloader listens with.</summary>
        public virtual void SetDownloadModeSettings(enumDeviceType deviceType)
        {
            EnterDownloadMode();
            InDownloadMode = true;
        }

        /// <summary>After detection: a bootloader found in normal mode or the reverse gets the other settings.</summary>
        public virtual void SetDeviceConnectionSettingsIfMismatched(enumDeviceType deviceType)
        {
            bool bootloader = IsBootloader(deviceType);
            if (bootloader && !InDownloadMode && SupportsDownloading)
                SetDownloadModeSettings(deviceType);
            else if (!bootloader && InDownloadMode)
                SetNormalModeSettings(deviceType);
        }

        private static bool IsBootloader(enumDeviceType t) =>
            t == enumDeviceType.EmStatPicoBootLoader || t == enumDeviceType.EmStat4Bootloader ||
            t == enumDeviceType.NexusBootloader || t == enumDeviceType.SensitWearableBootloader ||
            t == enumDeviceType.SAMBAProgramPort;

        /// <summary>True when the instrument answers the version command.</summary>
        public bool TestConnection()
        {
            try { return !string.IsNullOrEmpty(GetVersionString()[0]); }
            catch (Exception) { return false; }
        }

        public async Task<bool> TestConnectionAsync()
        {
            try { return !string.IsNullOrEmpty((await GetVersionStringAsync().ConfigureAwait(false))[0]); }
            catch (Exception) { return false; }
        }

        /// <summary>Time the version query waits for the reply to end.</summary>
        protected virtual int VersionTimeoutMs => 1000;

        /// <summary>
        /// Sends the version command 't' and returns { version, firmware time stamp, flags,
        /// special firmware description, custom device id }. The reply is "t" + version, then one
        /// line for each further field, closed by a line "*". Throws TimeoutException when the
        /// reply does not end in time.
        /// </summary>
        public string[] GetVersionString()
        {
            ClearBuffer();
            Write("t\n");
            string reply = string.Empty;
            var sw = Stopwatch.StartNew();
            while (!VersionReplyComplete(reply))
            {
                if (sw.ElapsedMilliseconds > VersionTimeoutMs)
                    throw new TimeoutException("No version reply from device.");
                string s = Read();
                if (string.IsNullOrEmpty(s))
                    System.Threading.Thread.Sleep(5);
                else
                    reply += s;
            }
            return ParseVersionReply(reply);
        }

        public async Task<string[]> GetVersionStringAsync()
        {
            await ClearBufferAsync().ConfigureAwait(false);
            await WriteAsync("t\n").ConfigureAwait(false);
            string reply = string.Empty;
            var sw = Stopwatch.StartNew();
            while (!VersionReplyComplete(reply))
            {
                if (sw.ElapsedMilliseconds > VersionTimeoutMs)
                    throw new TimeoutException("No version reply from device.");
                string s = await ReadAsync().ConfigureAwait(false);
                if (string.IsNullOrEmpty(s))
                    await Task.Delay(5).ConfigureAwait(false);
                else
                    reply += s;
            }
            return ParseVersionReply(reply);
        }

        private static bool VersionReplyComplete(string reply) =>
            reply.EndsWith("\n*\n") || reply.EndsWith("\r\n*\r\n") || reply.StartsWith("!") && reply.EndsWith("\n");

        private static string[] ParseVersionReply(string reply)
        {
            var result = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
            if (!reply.StartsWith("t"))
                return result;
            var lines = reply.Substring(1).Replace("\r", string.Empty).Split('\n');
            for (int i = 0; i < lines.Length && i < result.Length && lines[i] != "*"; i++)
                result[i] = lines[i].Trim();
            return result;
        }

        /// <summary>
        /// Maps the firmware version string (six characters naming the instrument, then the
        /// version digits) to the instrument type. Unknown strings give None.
        /// </summary>
        public static enumDeviceType FindDeviceType(string versionString)
        {
            if (string.IsNullOrEmpty(versionString) || versionString.Length < 6)
                return enumDeviceType.None;
            string id = versionString.Substring(0, 6).ToLowerInvariant();
            switch (id)
            {
                case "espico": return enumDeviceType.EmStatPico;
                case "espsim": return enumDeviceType.EmStatPicoSim;
                case "espbl_": return enumDeviceType.EmStatPicoBootLoader;
                case "es4_lr": return enumDeviceType.EmStat4LR;
                case "es4_hr": return enumDeviceType.EmStat4HR;
                case "es4_bl": return enumDeviceType.EmStat4Bootloader;
                case "nexus_": return enumDeviceType.Nexus;
                case "nex_bl": return enumDeviceType.NexusBootloader;
                case "sensit": return enumDeviceType.SensitWearable;
                case "sen_bl": return enumDeviceType.SensitWearableBootloader;
                case "ps4___": return enumDeviceType.CalnoRen4;
                case "es3___": return enumDeviceType.EmStat3;
                case "es3p__": return enumDeviceType.EmStat3P;
                case "es3bp_": return enumDeviceType.EmStat3BP;
                case "ps3___": return enumDeviceType.CalnoRen3;
                case "samba_": return enumDeviceType.SAMBAProgramPort;
                default: return enumDeviceType.None;
            }
        }
    }
}
