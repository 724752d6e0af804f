using System;
using System.Net;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Devices;
using Instrument;

namespace CalnoRen.Windows.Tests
{
    /// <summary>
    /// Runs the simulated potentiostat (stubs/Instrument, an EmStat Pico with a 10 kOhm resistor)
    /// on a free port of 127.0.0.1. It holds no licence key, so a full connection stops at the
    /// licence exchange, after the version and technique queries.
    /// </summary>
    internal sealed class SimulatedInstrument : IDisposable
    {
        internal readonly TcpInstrumentServer Server = new TcpInstrumentServer(new SimulatedPotentiostat(), 0);

        // The program, the proxy's polling timer and the instrument share one process here: on two cores the
        // program's blocking reads would otherwise hold the proxy's polls back past the connection's timeouts.
        static SimulatedInstrument() => System.Threading.ThreadPool.SetMinThreads(16, 16);

        internal IPEndPoint EndPoint => new IPEndPoint(IPAddress.Loopback, Server.Port);

        public void Dispose() => Server.Dispose();

        /// <summary>The device reads the instrument's version, then a connection is tried on it.</summary>
        internal static async Task AssertReachesTheLicenceExchange(Device device)
        {
            device.Open();
            string[] version = await device.GetVersionStringAsync();
            Assert.StartsWith("espico1601", version[0]);
            device.Close();
            await AssertConnectionStopsAtTheLicence(device);
        }

        internal static async Task AssertConnectionStopsAtTheLicence(Device device)
        {
            Exception refused = await Assert.ThrowsAnyAsync<Exception>(() => CommManager.CommManagerAsync(device));
            Assert.EndsWith("0033", refused.Message); // the instrument's answer to the licence challenge
        }
    }
}
