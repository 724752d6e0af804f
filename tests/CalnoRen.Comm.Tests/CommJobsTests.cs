using System;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Techniques;
using Instrument;

namespace CalnoRen.Comm.Tests
{
    /// <summary>The device jobs run through CommManager against the simulated instrument (a 10 kOhm resistor).</summary>
    public class CommJobsTests
    {
        private const double Resistance = 10_000;

        private static async Task<(SimulatedPotentiostat, CommManager)> ConnectAsync(Action<SimulatedPotentiostat> setup = null)
        {
            var instrument = new SimulatedPotentiostat { Resistance = Resistance };
            setup?.Invoke(instrument);
            var device = new LoopbackDevice(instrument);
            await device.OpenAsync();
            var manager = await CommManager.CommManagerAsync(device);
            return (instrument, manager);
        }

        private static async Task<Measurement> MeasureAsync(CommManager manager, Method method)
        {
            var ended = new TaskCompletionSource<Measurement>(TaskCreationOptions.RunContinuationsAsynchronously);
            manager.MeasurementEnding += (c, m) => ended.TrySetResult(m);
            string error = await manager.MeasureAsync(method);
            Assert.True(string.IsNullOrEmpty(error), error);
            var done = await Task.WhenAny(ended.Task, Task.Delay(20000));
            Assert.Same(ended.Task, done);
            return await ended.Task;
        }

        [Fact]
        public async Task Connect_detects_the_model_from_the_firmware_version()
        {
            var (_, manager) = await ConnectAsync();
            Assert.Equal(enumDeviceType.EmStatPico, manager.ClientConnection.DeviceType);
            Assert.IsAssignableFrom<ClientConnectionESP>(manager.ClientConnection);
        }

        [Fact]
        public async Task Linear_sweep_currents_follow_the_resistor()
        {
            var (_, manager) = await ConnectAsync();
            var lsv = new LinearSweep { BeginPotential = -0.5f, EndPotential = 0.5f, StepPotential = 0.1f, Scanrate = 1f };
            var measurement = await MeasureAsync(manager, lsv);
            var curve = measurement.GetCurveArray().First();
            double[] e = curve.GetXValues(), i = curve.GetYValues();
            Assert.Equal(11, e.Length);
            for (int k = 0; k < e.Length; k++)
                Assert.Equal(e[k] / Resistance * 1e6, i[k], 3); // µA
        }

        [Fact]
        public async Task Chronoamperometry_current_is_potential_over_resistance()
        {
            var (_, manager) = await ConnectAsync();
            var ca = new AmperometricDetection { Potential = 0.2f, IntervalTime = 0.1f, RunTime = 1f };
            var measurement = await MeasureAsync(manager, ca);
            double[] i = measurement.GetCurveArray().First().GetYValues();
            Assert.Equal(10, i.Length);
            Assert.All(i, v => Assert.Equal(0.2 / Resistance * 1e6, v, 3));
        }

        [Fact]
        public async Task Abort_ends_a_running_measurement_early()
        {
            var (instrument, manager) = await ConnectAsync(s => s.MillisecondsPerInterval = 50);
            var ended = new TaskCompletionSource<Measurement>(TaskCreationOptions.RunContinuationsAsynchronously);
            manager.MeasurementEnding += (c, m) => ended.TrySetResult(m);
            var ca = new AmperometricDetection { Potential = 0.1f, IntervalTime = 0.1f, RunTime = 100f };
            await manager.MeasureAsync(ca);
            await Task.Delay(300);
            await manager.AbortAsync();
            Assert.Same(ended.Task, await Task.WhenAny(ended.Task, Task.Delay(10000)));
            Assert.InRange(ended.Task.Result.GetCurveArray().First().GetYValues().Length, 1, 999);
            Assert.False(instrument.Running);
        }

        [Fact]
        public async Task Manual_control_sets_potential_reads_current_and_switches_the_cell()
        {
            var (instrument, manager) = await ConnectAsync();
            await manager.SetPotentialAsync(0.3f);
            await manager.CellOnAsync(true);
            Assert.True(instrument.CellOn);
            float current = await manager.ReadCurrentAsync();
            Assert.Equal(0.3 / Resistance * 1e6, current, 2);
            await manager.CellOnAsync(false);
            Assert.False(instrument.CellOn);
        }

        [Fact]
        public async Task A_method_the_capabilities_refuse_is_not_started()
        {
            var (instrument, manager) = await ConnectAsync(s => s.SupportedTechniques.Remove(LinearSweep.TechniqueNumber));
            var lsv = new LinearSweep { BeginPotential = 0f, EndPotential = 0.5f, StepPotential = 0.1f, Scanrate = 1f };
            string error = await manager.MeasureAsync(lsv);
            Assert.False(string.IsNullOrEmpty(error));
            Assert.False(instrument.Running);
        }
    }
}
