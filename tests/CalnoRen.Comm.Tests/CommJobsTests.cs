/*
 * Runs device and connection jobs against the simulated instrument, mostly through a
 * LoopbackDevice. Two small Device and CommManager subclasses script replies and expose the
 * mode-change report. Each test calls Open, which builds a fresh instrument and device, so no
 * state carries over between tests. The last test checks only method validation against the Pico
 * capabilities and uses no device.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using Instrument;

namespace CalnoRen.Comm.Tests
{
    /// <summary>
    /// The device jobs against the simulated instrument (an EmStat Pico with a 10 kOhm resistor
    /// as cell). The instrument holds no licence key, so a full connection stops at the licence
    /// exchange; measurement scripts stop at their first indented line, whose indentation is a
    /// hidden string.
    /// </summary>
    public class CommJobsTests
    {
        /// <summary>
        /// The instrument is returned along with the device so that a test can check its state,
        /// such as Running.
        /// </summary>
        private static (SimulatedPotentiostat, LoopbackDevice) Open()
        {
            var instrument = new SimulatedPotentiostat { Resistance = 10_000 };
            var device = new LoopbackDevice(instrument);
            device.Open();
            return (instrument, device);
        }

        [Fact]
        public async Task Connect_detects_the_model_from_the_firmware_version()
        {
            var (_, device) = Open();
            string[] version = await device.GetVersionStringAsync();
            // The model is found from the first element of the version reply alone.
            Assert.Equal(enumDeviceType.EmStatPico, ClientConnection.FindDeviceType(version[0]));
        }

        [Fact]
        public async Task Connecting_stops_at_the_licence_exchange_of_an_unlicensed_instrument()
        {
            var (_, device) = Open();
            var refused = await Assert.ThrowsAnyAsync<Exception>(() => CommManager.CommManagerAsync(device));
            Assert.EndsWith("0033", refused.Message); // the instrument's answer to the licence challenge
        }

        /// <summary>
        /// The property builds new method objects on every read, so each theory case gets its own.
        /// </summary>
        public static TheoryData<Method> Measurements => new TheoryData<Method>
        {
            new LinearSweep { BeginPotential = -0.5f, EndPotential = 0.5f, StepPotential = 0.1f, Scanrate = 1f },
            new AmperometricDetection { Potential = 0.2f, IntervalTime = 0.1f, RunTime = 1f },
        };

        [Theory]
        [MemberData(nameof(Measurements))]
        public void A_measurement_script_stops_at_its_hidden_indentation(Method method)
        {
            var (instrument, device) = Open();
            string script = method.ToMethodScript(new EmStatPicoCapabilities()).ToString();
            // The script built for the Pico capabilities must contain the hidden indentation
            // string taken from the string table.
            Assert.Contains(StringTable.Get(-932549333), script);

            device.Write(script);
            string reply = string.Empty;
            // Polls up to 100 times, about 10 ms apart, stopping early once a '!' shows up in the
            // accumulated reply.
            for (int i = 0; i < 100 && !reply.Contains('!'); i++)
            {
                reply += device.Read();
                System.Threading.Thread.Sleep(10);
            }
            Assert.Contains("!0001", reply);
            // No "P" in the reply and an instrument that is not running are taken here to mean the
            // measurement never started.
            Assert.DoesNotContain("P", reply);
            Assert.False(instrument.Running);
        }

        /// <summary>A device that answers each write with the next reply of its list.</summary>
        private sealed class ScriptedDevice : Device
        {
            /// <summary>
            /// Each Write ignores its text and appends the next queued reply to _pending, and Read
            /// hands back and clears whatever is pending. Once the queue is empty, writes add
            /// nothing.
            /// </summary>
            private readonly System.Collections.Generic.Queue<string> _replies;
            private string _pending = string.Empty;

            public ScriptedDevice(params string[] replies) => _replies = new System.Collections.Generic.Queue<string>(replies);

            public override void Open() => _isClosed = false;
            public override void Close() => _isClosed = true;
            public override string Read() { string r = _pending; _pending = string.Empty; return r; }
            public override void Write(string s) { if (_replies.Count > 0) _pending += _replies.Dequeue(); }
        }

        [Fact]
        public async Task A_serial_read_that_timed_out_is_read_again()
        {
            // Replies go out one per write, in order. The test expects the first serial request to
            // time out and the next one to read back serial number 100.
            var device = new ScriptedDevice(string.Empty, "g22630064");
            device.Open();
            var conn = new ClientConnectionPS4();
            await conn.InitClientConnectionAsync(true, device, "espico1601");

            await Assert.ThrowsAsync<TimeoutException>(() => conn.GetDeviceSerialAsync());
            DeviceSerial serial = await conn.GetDeviceSerialAsync();
            Assert.Equal(100, serial.Number);
        }

        private sealed class ModeReportingManager : CommManager
        {
            public ModeReportingManager(ClientConnection connection) : base(connection, true) { }
            /// <summary>
            /// OnModeChangedAsync is not awaited, and reported is checked right after this call, so
            /// the handler must already have run by the time the call returns.
            /// </summary>
            public void ReportModeChanged() => OnModeChangedAsync();
        }

        [Fact]
        public async Task A_mode_change_reaches_the_async_mode_listeners()
        {
            var (_, device) = Open();
            var conn = new ClientConnectionMS(true, device, (await device.GetVersionStringAsync())[0]);
            using var manager = new ModeReportingManager(conn);
            CommManager.ModeChangedAsyncEventArgs reported = null;
            manager.ModeChangedAsync += (_, e) => reported = e;

            manager.ReportModeChanged();

            Assert.NotNull(reported);
            Assert.Equal(manager.Mode, reported.Mode);
        }

        [Fact]
        public void A_method_the_capabilities_refuse_is_reported_fatal()
        {
            var capabilities = new EmStatPicoCapabilities();
            // Only the amperometric technique is allowed, so the linear sweep falls outside the
            // capabilities.
            capabilities.SetSupportedTechniques(new[] { new AmperometricDetection().Technique });
            var lsv = new LinearSweep { BeginPotential = 0f, EndPotential = 0.5f, StepPotential = 0.1f, Scanrate = 1f };

            var ca = new AmperometricDetection { Potential = 0.2f, IntervalTime = 0.1f, RunTime = 1f };
            // The expected error text is the technique-not-supported message formatted with the
            // refused method.
            string notSupported = string.Format(Resources.Ids.Error_Method_TechniqueNotSupported, lsv);

            // The linear sweep gets a fatal error with exactly that message, and the amperometric
            // method gets none.
            Assert.Contains(lsv.Validate(capabilities), e => e.IsFatal && e.Message == notSupported);
            Assert.DoesNotContain(ca.Validate(capabilities), e => e.Message == notSupported);
        }
    }
}
