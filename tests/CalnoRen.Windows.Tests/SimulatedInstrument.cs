using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using Instrument;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Runs the simulated potentiostat (stubs/Instrument) on a free port of 127.0.0.1.</summary>
    internal sealed class SimulatedInstrument : IDisposable
    {
        internal readonly TcpInstrumentServer Server = new TcpInstrumentServer(new SimulatedPotentiostat(), 0);

        internal IPEndPoint EndPoint => new IPEndPoint(IPAddress.Loopback, Server.Port);

        public void Dispose() => Server.Dispose();

        /// <summary>A short linear sweep.</summary>
        internal static LinearSweep Sweep() => new LinearSweep { BeginPotential = -0.5f, EndPotential = 0.5f, StepPotential = 0.1f, Scanrate = 1f };

        /// <summary>Connects a CommManager to the device, measures and waits for the end of the measurement.</summary>
        internal static async Task<Measurement> MeasureAsync(CommManager comm, Method method)
        {
            var ended = new TaskCompletionSource<Measurement>(TaskCreationOptions.RunContinuationsAsynchronously);
            comm.AfterEndMeasurement += (s, m) => ended.TrySetResult(m);
            string error = await comm.MeasureAsync(method);
            Assert.True(string.IsNullOrEmpty(error), error);
            Task done = await Task.WhenAny(ended.Task, Task.Delay(30_000));
            Assert.True(done == ended.Task, "the measurement did not end");
            return ended.Task.Result;
        }
    }
}
