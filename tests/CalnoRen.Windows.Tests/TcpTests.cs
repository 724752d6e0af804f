using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Plottables;
using CalnoRen.Windows.Comm;
using CalnoRen.Windows.Devices;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Job 2: TCPDevice to the simulated instrument, and the instrument shared through TCPProxy.</summary>
    public class TcpTests
    {
        private static void AssertOhmsLaw(Measurement m)
        {
            Curve curve = m.GetCurveArray().Single();
            Assert.True(curve.NPoints >= 10);
            // The cell is a 10 kOhm resistor: i = E / R (currents in uA).
            for (int i = 0; i < curve.NPoints; i++)
                Assert.Equal(curve.GetXValue(i) / 10_000 * 1e6, curve.GetYValue(i), 2);
        }

        [Fact]
        public async Task MeasureOverTcp()
        {
            using var sim = new SimulatedInstrument();
            var device = new TCPDevice(sim.EndPoint);
            CommManager comm = await CommManager.CommManagerAsync(device);
            try
            {
                AssertOhmsLaw(await SimulatedInstrument.MeasureAsync(comm, SimulatedInstrument.Sweep()));
            }
            finally
            {
                await comm.DisconnectAsync();
            }
        }

        [Fact]
        public async Task MeasureThroughTcpProxy()
        {
            using var sim = new SimulatedInstrument();
            var shared = new TCPDevice(sim.EndPoint);
            shared.Open();
            var proxy = new TCPProxy(shared);
            System.Net.IPEndPoint client = null;
            proxy.ClientConnect += (s, ep) => client = ep;
            proxy.Start();
            CommManager comm = await CommManager.CommManagerAsync(new TCPDevice(proxy.endpoint));
            try
            {
                Assert.NotNull(client);
                AssertOhmsLaw(await SimulatedInstrument.MeasureAsync(comm, SimulatedInstrument.Sweep()));
            }
            finally
            {
                await comm.DisconnectAsync();
                proxy.Stop();
                shared.Close();
            }
        }
    }
}
