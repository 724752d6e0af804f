/*
 * Tests the DataTable views over measurement data. MeasurementSet keeps one table per curve and
 * adds one when the measurement gets a new curve. CurveTable applies a unit prefix and the
 * polarographic sign. DataSetTable names its columns by array index. The clone tests check that
 * Clone of these tables keeps all 11 rows.
 */
using System;
using System.Data;
using System.Linq;
using CalnoRen.Plottables;
using CalnoRen.Units;
using CalnoRen.Windows.Data;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Job 3: the DataTable views of a measurement.</summary>
    public class DataTableTests
    {
        [Fact]
        public void TablesShowTheMeasurementAndFollowNewCurves()
        {
            Measurement m = TestData.SweepOverResistor();
            var set = new MeasurementSet(m);
            DataTable table = set.Tables.Cast<DataTable>().Single();
            Assert.Equal(11, table.Rows.Count);
            // Row 10 is the last of the 11 points: 0.5 V in column 1 and 50 in column 2, the same
            // 0.5 / 10 000 × 1e6 the session test checks.
            Assert.Equal(0.5, (double)table.Rows[10][1], 6);
            Assert.Equal(50.0, (double)table.Rows[10][2], 6);

            // Adding a curve to the measurement after the set was built makes the set add a table,
            // so it follows the curve list.
            m.AddCurve(TestData.SweepOverResistor(3, "second").GetCurveArray()[0]);
            Assert.Equal(2, set.Tables.Count);

            Curve curve = m.GetCurveArray()[0];
            var withPrefix = new CurveTable(curve, new Prefix(1e-3, "m"), true);
            // Polarographic convention flips currents in uA; prefix 1e-3 scales them.
            Assert.Equal(-0.05, (double)withPrefix.Rows[10][2], 6);

            var dataSet = new CalnoRen.Data.DataSet();
            dataSet.AddDataArray(curve.XAxisDataArray);
            dataSet.AddDataArray(curve.YAxisDataArray);
            var dataSetTable = new DataSetTable(dataSet);
            Assert.Equal(11, dataSetTable.Rows.Count);
            // Column "0" is the potential array, the first one added to the data set.
            Assert.Equal(0.5, (double)dataSetTable.Rows[10]["0"], 6);
        }

        [Fact]
        public void CurveTableClonedWithItsRows()
        {
            Curve curve = TestData.SweepOverResistor().GetCurveArray()[0];
            DataTable clone = new CurveTable(curve, new Prefix(1e-3, "m")).Clone();
            Assert.Equal(11, clone.Rows.Count);
            Assert.Equal(0.05, (double)clone.Rows[10][2], 6);
        }

        [Fact]
        public void DataSetTableClonedWithItsRows()
        {
            Curve curve = TestData.SweepOverResistor().GetCurveArray()[0];
            var dataSet = new CalnoRen.Data.DataSet();
            dataSet.AddDataArray(curve.XAxisDataArray);
            dataSet.AddDataArray(curve.YAxisDataArray);
            DataTable clone = new DataSetTable(dataSet).Clone();
            Assert.Equal(11, clone.Rows.Count);
            Assert.Equal(0.5, (double)clone.Rows[10]["0"], 6);
        }
    }
}
