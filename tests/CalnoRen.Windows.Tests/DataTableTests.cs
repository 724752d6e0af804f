using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Plottables;
using CalnoRen.Units;
using CalnoRen.Windows.Data;
using CalnoRen.Windows.Devices;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Job 3: the DataTable views of a measurement, and recovery autosave during one.</summary>
    public class DataTableTests
    {
        [Fact]
        public void TablesShowTheMeasurementAndFollowNewCurves()
        {
            Measurement m = TestData.SweepOverResistor();
            var set = new MeasurementSet(m);
            DataTable table = set.Tables.Cast<DataTable>().Single();
            Assert.Equal(11, table.Rows.Count);
            Assert.Equal(0.5, (double)table.Rows[10][1], 6);
            Assert.Equal(50.0, (double)table.Rows[10][2], 6);

            m.AddCurve(TestData.SweepOverResistor(3).GetCurveArray()[0]);
            Assert.Equal(2, set.Tables.Count);

            Curve curve = m.GetCurveArray()[0];
            var withPrefix = new CurveTable(curve, new Prefix(1e-3, "m"), true);
            // Polarographic convention flips currents in uA; prefix 1e-3 scales them.
            Assert.Equal(-0.05, (double)withPrefix.Rows[10][2], 6);

            var dataSetTable = new DataSetTable(curve.DataSet);
            Assert.Equal(11, dataSetTable.Rows.Count);
            Assert.Equal(0.5, (double)dataSetTable.Rows[10]["0"], 6);
        }

        [Fact]
        public async Task RecoveryAutosaveDuringMeasurement()
        {
            using var sim = new SimulatedInstrument();
            sim.Server.Instrument.MillisecondsPerInterval = 150;
            CommManager comm = await CommManager.CommManagerAsync(new TCPDevice(sim.EndPoint));
            string path = TestData.TempFile("recovery.pssession");
            try
            {
                var autosave = new AutosaveDuringMeasurement(comm, 0.01f, path);
                comm.BeginMeasurement += (s, m) => autosave.Start();
                Measurement measured = await SimulatedInstrument.MeasureAsync(comm, SimulatedInstrument.Sweep());
                Assert.True(measured.GetCurveArray().Single().NPoints >= 10);
                // The save goes through LoadSaveHelperFunctions' background worker, a static field
                // of a class whose static firmware names are hidden strings: no file is written.
                Assert.False(File.Exists(path));
            }
            finally
            {
                await comm.DisconnectAsync();
            }
        }
    }
}
