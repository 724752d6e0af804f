/*
 * Saves sessions into a MemoryStream and loads them back, then compares measurements and curves.
 * The stream's Position is reset to 0 between Save and Load, because Load reads from the current
 * position. Other tests cover overload and underload counts, side-by-side CSV export of curves,
 * chosen EIS columns, and derivative arrays that follow live data arrays as points arrive.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;

namespace CalnoRen.Tests;

public class DataTests
{
    [Fact]
    public void SessionSavedAndLoadedGivesTheSameCurves()
    {
        var curve = TestData.MakeCurve(x => 2 * x + 1, 11, title: "line");
        var session = new SessionManager();
        session.AddMeasurement(TestData.MakeMeasurement(curve, "first"), true, true);

        var stream = new MemoryStream();
        session.Save(stream, "test" + SessionFile.SESSIONFILE_EXTENSION);
        // Save leaves the stream positioned at its end, so without this rewind Load would find
        // nothing to read.
        stream.Position = 0;
        var loaded = new SessionManager();
        loaded.Load(stream, "test" + SessionFile.SESSIONFILE_EXTENSION);

        var m = Assert.Single(loaded.Measurements);
        Assert.Equal("first", m.Title);
        var c = Assert.Single(m.GetCurveArray());
        Assert.Equal("line", c.Title);
        Assert.Equal(curve.GetXValues(), c.GetXValues());
        Assert.Equal(curve.GetYValues(), c.GetYValues());
    }

    [Fact]
    public void SessionLoadKeepsTheCountsOfOverloadedCurrents()
    {
        var curve = TestData.MakeCurve(x => x, 5);
        var currents = (DataArrayCurrents)curve.YAxisDataArray;
        // The reading at index 1 is replaced by one with Overload status.
        currents[1] = new CurrentReading(9, CurrentRange.FromMicroamps(1000), ReadingStatus.Overload);
        var session = new SessionManager();
        session.AddMeasurement(TestData.MakeMeasurement(curve), true, true);
        var stream = new MemoryStream();
        session.Save(stream, "a.pssession");

        stream.Position = 0;
        var loaded = new SessionManager();
        loaded.Load(stream, "a.pssession");
        var c = Assert.Single(Assert.Single(loaded.Measurements).GetCurveArray());
        // The count of overloaded readings, one, survives the save and load.
        Assert.Equal(1, ((DataArrayCurrents)c.YAxisDataArray).NOverloads);
    }

    [Fact]
    public void CurveCountsItsUnderloadedCurrents()
    {
        var x = new DataArrayPotentials("Potential", DataArrayType.Potential);
        var y = new DataArrayCurrents("Current", DataArrayType.Current);
        // Three readings are added, and only the middle one is Underload.
        foreach (var status in new[] { ReadingStatus.OK, ReadingStatus.Underload, ReadingStatus.OK })
        {
            x.Add(new VoltageReading(0, ReadingStatus.OK));
            y.Add(new CurrentReading(0, CurrentRange.FromMicroamps(1000), status));
        }
        Assert.Equal(1, new Curve(x, y, "c").GetNUnderloads());
    }

    [Fact]
    public void SessionLoadWithoutAddReplacesTheMeasurements()
    {
        var session = new SessionManager();
        session.AddMeasurement(TestData.MakeMeasurement(TestData.MakeCurve(x => x, 5)), true, true);
        var stream = new MemoryStream();
        session.Save(stream, "a.pssession");

        var other = new SessionManager();
        other.AddMeasurement(TestData.MakeMeasurement(TestData.MakeCurve(x => -x, 5), "old"), true, true);
        stream.Position = 0;
        // With add set to false, the loaded measurement replaces the existing ones, so "old" is
        // gone.
        other.Load(stream, "a.pssession", add: false);
        Assert.DoesNotContain(other.Measurements, m => m.Title == "old");

        stream.Position = 0;
        // With add set to true, the same measurement is appended, which makes two.
        other.Load(stream, "a.pssession", add: true);
        Assert.Equal(2, other.Measurements.Count);
    }

    [Fact]
    public void NotASessionFileIsRefused()
    {
        // The bytes are a UTF-16 JSON array, not a session, so Load throws InvalidDataException.
        var stream = new MemoryStream(Encoding.Unicode.GetBytes("[1, 2]"));
        Assert.Throws<InvalidDataException>(() => new SessionManager().Load(stream, "bad.pssession"));
    }

    [Fact]
    public void CurvesExportToCsvSideBySide()
    {
        // Curve a has 3 points, x = 0, 0.5 and 1. Curve b has 2 points, x = 0 and 1, with y = 0
        // and 10.
        var a = TestData.MakeCurve(x => x, 3, 0, 1, "a");
        var b = TestData.MakeCurve(x => 10 * x, 2, 0, 1, "b");
        var stream = new MemoryStream();
        CSVDataFile.SaveCurves(stream, "notes", new Dictionary<Curve, Measurement> { { a, null }, { b, null } });

        // The output is UTF-16 with a leading byte order mark, which is trimmed. Lines are split
        // on '\n' and a trailing '\r' is removed.
        var lines = Encoding.Unicode.GetString(stream.ToArray()).TrimStart('\uFEFF').Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        Assert.Equal("notes", lines[0]);
        // Each curve's title takes two columns, one for x and one for y.
        Assert.Equal("a,,b,", lines[1]);
        Assert.Equal("0,0,0,0", lines[3]);
        // Row by row, b's second point (1, 10) sits beside a's second point (0.5, 0.5). On the
        // next row a's last point has no partner, so b's columns stay empty.
        Assert.Equal("0.5,0.5,1,10", lines[4]);
        Assert.Equal("1,1,,", lines[5]);
    }

    [Fact]
    public void EisDataExportsTheChosenColumns()
    {
        // The impedance is 100 - j·1000/f. At 1000 Hz that is 100 - 1j, and at 10 Hz it is 100 -
        // 100j.
        var eis = TestData.MakeEis(f => new System.Numerics.Complex(100, -1000 / f), new[] { 1000.0, 10.0 });
        var stream = new MemoryStream();
        CSVDataFile.SaveEISData(stream, new Dictionary<Measurement, List<EISData>> { { new Measurement(), new List<EISData> { eis } } },
            CSVDataFile.EnumEISDataColumns.ReZ | CSVDataFile.EnumEISDataColumns.ImZ | CSVDataFile.EnumEISDataColumns.AbsZ);

        var lines = Encoding.Unicode.GetString(stream.ToArray()).TrimStart('\uFEFF').Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        // The header has four columns: frequency plus the three chosen columns.
        Assert.Equal(4, lines[1].Split(',').Length);
        // |Z| at 1000 Hz is sqrt(100² + 1²) = 100.005. The imaginary column shows 1 for an
        // imaginary part of -1.
        Assert.Equal("1000,100,1,100.005", lines[2]);
        // At 10 Hz, |Z| is sqrt(100² + 100²) = 141.42136.
        Assert.Equal("10,100,100,141.42136", lines[3]);
    }

    [Fact]
    public void DerivativeOfAFinishedCurveHasOneEntryPerPoint()
    {
        var curve = TestData.MakeCurve(x => x * x, 5);
        // A curve of 5 points gives a derivative of 5 entries.
        Assert.Equal(5, DataArrayDerivative.GetDataArrayDerivative(curve.XAxisDataArray, curve.YAxisDataArray).Count);
    }

    [Fact]
    public void DerivativeOfALiveCurveEndsAsTheDerivativeOfTheFinishedOne()
    {
        var x = new DataArrayPotentials("Potential", DataArrayType.Potential);
        var y = new DataArrayCurrents("Current", DataArrayType.Current);
        DataArray live = null;
        for (int i = 0; i < 6; i++)
        {
            x.Add(new VoltageReading(i, ReadingStatus.OK));
            y.Add(new CurrentReading(i * i, CurrentRange.FromMicroamps(1000), ReadingStatus.OK));
            // Each new point is announced to its array, so a derivative made from the arrays can
            // follow them.
            x.OnNewDataAdded(1);
            y.OnNewDataAdded(1);
            // The derivative is made once, after the first point, and then only follows the arrays
            // as they grow.
            live ??= DataArrayDerivative.GetDataArrayDerivative(x, y);
        }
        x.Finish();
        y.Finish();
        // With x = i and y = i², inner entries are central differences, for example (4 - 0)/2 = 2
        // at i = 1. The ends use one-sided differences: 1 - 0 = 1 and 25 - 16 = 9.
        Assert.Equal(new[] { 1.0, 2, 4, 6, 8, 9 }, live.GetValues());
    }

    [Fact]
    public void SecondDerivativeOfALiveCurveKeepsEveryPoint()
    {
        var x = new DataArrayPotentials("Potential", DataArrayType.Potential);
        var y = new DataArrayCurrents("Current", DataArrayType.Current);
        DataArray live = null;
        for (int i = 0; i < 6; i++)
        {
            x.Add(new VoltageReading(i, ReadingStatus.OK));
            y.Add(new CurrentReading(i * i * i, CurrentRange.FromMicroamps(1000), ReadingStatus.OK));
            x.OnNewDataAdded(1);
            y.OnNewDataAdded(1);
            live ??= DataArraySecondDerivative.GetDataArraySecondDerivative(x, y);
        }
        x.Finish();
        y.Finish();
        // With y = i³, entries 1 to 3 are central second differences, for example 27 - 2·8 + 1 =
        // 12 at i = 2. The first and last two entries are not central values.
        Assert.Equal(new[] { 3.0, 6, 12, 18, 16.5, 12 }, live.GetValues());
    }

    [Fact]
    public void CopiedEisDataKeepsItsFrequencies()
    {
        var eis = TestData.MakeEis(f => new System.Numerics.Complex(100, -1000 / f), new[] { 1000.0, 10.0 });
        // A copy made with the EISData constructor has as many frequencies as the source.
        Assert.Equal(eis.NFrequencies, new EISData(eis).NFrequencies);
    }
}
