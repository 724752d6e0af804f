/*
 * Connects a TCPDevice straight to the simulated instrument, and also through a TCPProxy that
 * shares an already opened device, checking the proxy's connect and disconnect events.
 */
using System.Net;
using System.Threading.Tasks;
using CalnoRen.Windows.Comm;
using CalnoRen.Windows.Devices;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Job 2: TCPDevice to the simulated instrument, and the instrument shared through TCPProxy.</summary>
    public class TcpTests
    {
        [Fact]
        public async Task TcpDeviceReachesTheInstrument()
        {
            using var sim = new SimulatedInstrument();
            await SimulatedInstrument.AssertReachesTheLicenceExchange(new TCPDevice(sim.EndPoint));
        }

        [Fact]
        public async Task InstrumentSharedThroughTcpProxy()
        {
            using var sim = new SimulatedInstrument();
            var shared = new TCPDevice(sim.EndPoint);
            // The shared device is opened before the proxy takes it, and it is closed only after
            // the proxy has stopped.
            shared.Open();
            var proxy = new TCPProxy(shared);
            IPEndPoint connected = null, disconnected = null;
            proxy.ClientConnect += (s, ep) => connected = ep;
            proxy.ClientDisconnect += (s, ep) => disconnected = ep;
            proxy.Start();
            try
            {
                // The proxy accepts one client: the connection is the first the client makes.
                await SimulatedInstrument.AssertConnectionStopsAtTheLicence(new TCPDevice(proxy.endpoint));
                // ClientConnect must have fired by the time the connection attempt has failed.
                Assert.NotNull(connected);
            }
            finally
            {
                proxy.Stop();
                shared.Close();
            }
            // This check runs only if the try block succeeded. After Stop, the disconnect event
            // must have reported the same client endpoint as the connect event.
            Assert.Equal(connected, disconnected);
        }
    }
}
