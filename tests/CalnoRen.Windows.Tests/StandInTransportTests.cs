/*
 * Runs Bluetooth and BLE device discovery against a SimulatedInstrument whose endpoint is given in
 * the CALNOREN_SIM environment variable. The tests check that a device is found, what it is named,
 * that it reaches the licence exchange, and that Close drops its TCP link. Without the variable,
 * Bluetooth discovery finds nothing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using CalnoRen.Devices;
using CalnoRen.Windows.Devices;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Job 5: transports whose host is missing here, run on their stand-ins (one class: they share the CALNOREN_SIM setting).</summary>
    public class StandInTransportTests
    {
        /// <summary>
        /// Sets CALNOREN_SIM for the job and clears it in finally even when the job fails, before
        /// the using block disposes the simulator, so no other test sees a stale address.
        /// </summary>
        private static async Task WithSimulator(Func<Task> job)
        {
            using var sim = new SimulatedInstrument();
            Environment.SetEnvironmentVariable("CALNOREN_SIM", sim.EndPoint.ToString());
            try
            {
                await job();
            }
            finally
            {
                Environment.SetEnvironmentVariable("CALNOREN_SIM", null);
            }
        }

        [Fact]
        public Task BluetoothDeviceFoundAndReachesTheInstrument() => WithSimulator(async () =>
        {
            Device device = (await BluetoothDevice.DiscoverDevicesAsync()).Single();
            Assert.Equal("CalnoRen Sim [BT]", device.ToString());
            await SimulatedInstrument.AssertReachesTheLicenceExchange(device);
        });

        [Fact]
        public Task BleDeviceFoundAndReachesTheInstrument() => WithSimulator(async () =>
        {
            string errors = string.Empty;
            Device device = BLEDevice.DiscoverDevices(ref errors).Single();
            Assert.EndsWith("Native BLE", device.ToString());
            await SimulatedInstrument.AssertReachesTheLicenceExchange(device);
        });

        [Fact]
        public Task BleDeviceClosedLetsGoOfTheInstrument() => WithSimulator(() =>
        {
            int port = IPEndPoint.Parse(Environment.GetEnvironmentVariable("CALNOREN_SIM")).Port;
            // Counts as linked when any established TCP connection on this machine has the
            // simulator's port as its remote end.
            bool Linked() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Any(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
            string errors = string.Empty;
            Device device = BLEDevice.DiscoverDevices(ref errors).Single();

            device.Open();
            // Open must hold a connection and Close must end it; a socket left open would keep
            // Linked true and fail the second assert.
            Assert.True(Linked());
            device.Close();
            Assert.False(Linked());
            return Task.CompletedTask;
        });

        [Fact]
        public void WithoutARadioNoBluetoothDeviceIsFound()
        {
            string errors = string.Empty;
            // No simulator address is set here, so discovery returns an empty list instead of
            // throwing.
            Assert.Empty(BluetoothDevice.DiscoverDevices(ref errors));
        }
    }
}
