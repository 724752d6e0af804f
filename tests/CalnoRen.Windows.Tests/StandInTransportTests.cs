using System;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Windows.Devices;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Job 5: transports whose host is missing here, run on their stand-ins.</summary>
    public class StandInTransportTests
    {
        [Fact]
        public async Task BluetoothDeviceFoundAndMeasuresOnTheStandIn()
        {
            using var sim = new SimulatedInstrument();
            Environment.SetEnvironmentVariable("CALNOREN_SIM", sim.EndPoint.ToString());
            try
            {
                Device device = (await BluetoothDevice.DiscoverDevicesAsync()).Single();
                Assert.Equal("CalnoRen Sim [BT]", device.ToString());
                CommManager comm = await CommManager.CommManagerAsync(device);
                try
                {
                    Measurement m = await SimulatedInstrument.MeasureAsync(comm, SimulatedInstrument.Sweep());
                    Assert.True(m.GetCurveArray().Single().NPoints >= 10);
                }
                finally
                {
                    await comm.DisconnectAsync();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CALNOREN_SIM", null);
            }
        }

        [Fact]
        public async Task BleDeviceFoundAndTalksOnTheStandIn()
        {
            using var sim = new SimulatedInstrument();
            Environment.SetEnvironmentVariable("CALNOREN_SIM", sim.EndPoint.ToString());
            try
            {
                string errors = string.Empty;
                Device device = BLEDevice.DiscoverDevices(ref errors).Single();
                CommManager comm = await CommManager.CommManagerAsync(device);
                try
                {
                    Measurement m = await SimulatedInstrument.MeasureAsync(comm, SimulatedInstrument.Sweep());
                    Assert.True(m.GetCurveArray().Single().NPoints >= 10);
                }
                finally
                {
                    await comm.DisconnectAsync();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CALNOREN_SIM", null);
            }
        }

        [Fact]
        public void WithoutARadioNothingIsFound()
        {
            string errors = string.Empty;
            Assert.Empty(BluetoothDevice.DiscoverDevices(ref errors));
        }
    }
}
