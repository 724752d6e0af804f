/*
 * Builds a CalnoRen session in code, saves it as a .pssession file and checks what the CalnoRen
 * plug-in loads from it through the shared test host. WriteSession gives each of its two
 * measurements a time array and a current array. The tests check that each measurement becomes one
 * dataset named by its title, with only the current array as a signal. They also check what
 * happens to a measurement without a time array and to a file that is not a session.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using Nexus.Core.Signals.Types;
using static Nexus.Plugins.Tests.CsvAndResultPluginHost;

namespace Nexus.Plugins.Tests;

public class CalnoRenPluginTests
{
    /// <summary>A session of two chronoamperometry-like measurements (time and current), saved as CalnoRen.Windows saves it.</summary>
    private static string WriteSession(string dir, bool secondWithoutTime = false)
    {
        var session = new SessionManager();
        foreach (var title in new[] { "first", "second" })
        {
            var time = new DataArrayTime("time");
            var currents = new DataArrayCurrents("current", DataArrayType.Current);
            time.AddRange(new[] { 0.0, 0.5, 1.0 });
            foreach (var i in new[] { 1.0, 2.0, 3.0 })
                currents.Add(new CurrentReading(i, CurrentRange.AvailableCurrentRanges[0], ReadingStatus.OK));
            var m = new Measurement(new LinearSweep()) { Title = title };
            // With secondWithoutTime, the second measurement's data set holds only its currents,
            // while its curve still refers to the time array built for it.
            if (!(secondWithoutTime && title == "second"))
                m.DataSet.Insert(0, time);
            // Appending at Count puts the currents after the time array, at index 1, or at index 0
            // when the time array was left out.
            m.DataSet.Insert(m.DataSet.Count, currents);
            m.AddCurve(new Curve(time, currents, title));
            session.AddMeasurement(m, false, false);
        }
        session.MethodForEditor = session.First().Method;
        var path = Path.Combine(dir, "run.pssession");
        using (var writer = new StreamWriter(path, false, Encoding.Unicode))
            session.Save(writer.BaseStream, path);
        return path;
    }

    [Fact]
    public async Task LoadsADatasetPerMeasurementWithASignalPerDataArray()
    {
        var file = WriteSession(NewDir());

        var host = await LoadFiles(Load("CalnoRenPlugin.dll"), file);

        Assert.Equal(new[] { "first", "second" }, host.Sets.Select(s => s.Name).OrderBy(n => n));
        var signal = Assert.Single(host.Sets.First().Data);
        // Both measurements hold the same currents, so whichever set comes first gives 1, 2, 3.
        Assert.Equal(new[] { 1.0, 2.0, 3.0 }, ((Sig0Dts<double>)signal.Signal).Value.Select(v => v.Value));
    }

    [Fact]
    public async Task MeasurementWithoutATimeArrayIsReportedAndTheOthersLoad()
    {
        var file = WriteSession(NewDir(), secondWithoutTime: true);

        var host = await LoadFiles(Load("CalnoRenPlugin.dll"), file);

        // The second measurement is dropped with one error naming it, and the first still loads on
        // its own.
        Assert.Equal("first", Assert.Single(host.Sets).Name);
        Assert.StartsWith("No time array found in measurement 'second'", Assert.Single(host.Errors).Message);
    }

    [Fact]
    public async Task FileThatIsNotASessionGivesNoDataset()
    {
        var file = Path.Combine(NewDir(), "notes.pssession");
        File.WriteAllText(file, "not a session", Encoding.Unicode);

        var host = await LoadFiles(Load("CalnoRenPlugin.dll"), file);

        Assert.Empty(host.Sets);
    }
}
