using System;
using System.Threading.Tasks;
using Instrument;

namespace CalnoRen.Comm.Tests
{
    /// <summary>
    /// A value package of a data line (what a MethodSCRIPT sandbox measurement stores for its
    /// generic values): two type characters, 7 hex digits offset by 2^27 and a prefix letter.
    /// </summary>
    public class ValuePackageTests
    {
        [Fact]
        public async Task A_value_package_is_an_offset_count_with_a_prefix_and_n_marks_no_value()
        {
            var device = new LoopbackDevice(new SimulatedPotentiostat());
            device.Open();
            var conn = new ClientConnectionMS(true, device, (await device.GetVersionStringAsync())[0]);

            Assert.True(conn.GetValueFromSubPackage("ma" + (0x8000000 - 250).ToString("X7") + "d", 10, out double value));
            Assert.Equal(-250, value);
            Assert.True(conn.GetValueFromSubPackage("ma0000000n", 10, out double none));
            Assert.True(double.IsNaN(none));
            Assert.ThrowsAny<Exception>(() => conn.GetValueFromSubPackage("ma8000000d", 12, out _));
        }
    }
}
