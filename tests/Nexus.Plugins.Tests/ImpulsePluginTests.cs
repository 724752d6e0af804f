/*
 * Tests the Impulse plug-in on CSV exports named <run>_<suffix>.csv, loaded alone or beside a
 * <run>_Metadata.log. The shared Csv has one row just before and one just after midnight, plus a
 * blank Pressure cell. The tests check how clock-only timestamps get dated from the log's start
 * date and how the run prefix becomes the dataset group. They also check how the log's live notes
 * become a notes signal, and how a file with a repeated column is turned away while the others
 * load.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nexus.Core.Signals.Types;
using static Nexus.Plugins.Tests.CsvAndResultPluginHost;

namespace Nexus.Plugins.Tests;

public class ImpulsePluginTests
{
    /// <summary>
    /// Of the five columns, the tests expect signals only for Temperature and Pressure, and the
    /// second row leaves Pressure empty.
    /// </summary>
    internal const string Csv =
        "TimeStamp,Temperature [C],Pressure [mbar],Method Name,State [enum]\n" +
        "23:59:59.500,20.5,1000,heat,1\n" +
        "0:00:00.250,21.25,,heat,2\n";

    [Fact]
    public async Task LoadsCsvWithMetadataLogStartDateAndLiveNotes()
    {
        var dir = NewDir();
        var file = Path.Combine(dir, "Run1_data.csv");
        File.WriteAllText(file, Csv);
        // The first live note sits on the Live notes line itself and the second on a line of its
        // own; both carry clock times without a date.
        File.WriteAllText(Path.Combine(dir, "Run1_Metadata.log"),
            "Experiment date, \"13-12-2026\"\n" +
            "Experiment time, \"23:00:00\"\n" +
            "Experiment duration, \"02:00:00\"\n" +
            "Operator, \"Ann\"\n" +
            "Live notes, \"23:30:00: heater on\"\n" +
            "0:15:00.500: valve shut\n");

        var host = await LoadFiles(Load("ImpulsePlugin.dll"), file);

        var set = Assert.Single(host.Sets);
        // The group takes the part of the file name before the underscore, Run1 for Run1_data.csv.
        Assert.Equal("Run1", set.Group.Name);
        Assert.Equal("Ann", set.Metadata.Single(m => m.ParameterName == "Operator").Value);
        // The notes signal comes first, and each column name keeps the space that stood before its
        // unit bracket.
        Assert.Equal(new[] { ("Live notes", null), ("Temperature ", "C"), ("Pressure ", "mbar") }, set.Data.Select(s => (s.ParameterName, s.UnitOfMeasurement)));
        var notes = (SigNotes<string>)set.Data[0].Signal;
        Assert.Equal(new[] { (new DateTime(2026, 12, 13, 23, 30, 0), "heater on"), (new DateTime(2026, 12, 14, 0, 15, 0, 500), "valve shut") },
            notes.Value.Select(n => (n.Time, n.Value)));
        // The clock runs past midnight: the second row lands on the next day.
        var temperature = (Sig0Dts<float?>)set.Data[1].Signal;
        Assert.Equal(new[] { (new DateTime(2026, 12, 13, 23, 59, 59, 500), (float?)20.5f), (new DateTime(2026, 12, 14, 0, 0, 0, 250), 21.25f) },
            temperature.Value.Select(v => (v.Time, v.Value)));
        // The blank Pressure cell of the second row gives no point, leaving one.
        Assert.Single(((Sig0Dts<float?>)set.Data[2].Signal).Value);
    }

    [Fact]
    public async Task LiveNotesOfARunOfDaysTakeTheDayChosenAtThePrompt()
    {
        var dir = NewDir();
        var file = Path.Combine(dir, "Run5_data.csv");
        // A single data row at 10:00:00.500, while the log's duration of 2.00:00:00 spans two
        // days.
        File.WriteAllText(file, "TimeStamp,Temperature [C]\n10:00:00.500,20.5\n");
        File.WriteAllText(Path.Combine(dir, "Run5_Metadata.log"),
            "Experiment date, \"13-12-2026\"\n" +
            "Experiment time, \"10:00:00\"\n" +
            "Experiment duration, \"2.00:00:00\"\n" +
            "Live notes, \"11:00:00: sample in\"\n" +
            "09:00:00: valve shut\n");

        var host = await LoadFiles(Load("ImpulsePlugin.dll"), file);

        // The host picks the first day offered: the start day for 11:00, the next day for 09:00.
        var notes = (SigNotes<string>)Assert.Single(host.Sets).Data.Single(s => s.ParameterName == "Live notes").Signal;
        // With a 10:00 start, 11:00 falls on the start day, while 09:00, earlier than the start,
        // lands on the following day.
        Assert.Equal(new[] { (new DateTime(2026, 12, 13, 11, 0, 0), "sample in"), (new DateTime(2026, 12, 14, 9, 0, 0), "valve shut") },
            notes.Value.Select(n => (n.Time, n.Value)));
    }

    [Fact]
    public async Task TwoFilesOfOnePrefixWithoutMetadataLogLoadIntoOneGroup()
    {
        var dir = NewDir();
        var files = new[] { Path.Combine(dir, "Run4_a.csv"), Path.Combine(dir, "Run4_b.csv") };
        foreach (var file in files)
            File.WriteAllText(file, Csv);

        var host = await LoadFiles(Load("ImpulsePlugin.dll"), files);

        // Without a metadata log each file still makes its own dataset, and the shared Run4 prefix
        // puts both in one group.
        Assert.Equal(2, host.Sets.Count);
        Assert.Single(host.Sets.Select(s => s.Group.Id).Distinct());
    }

    [Fact]
    public async Task FileWithRepeatedColumnIsRejectedWithMessageWhileOthersLoad()
    {
        var dir = NewDir();
        var good = Path.Combine(dir, "Run3_a.csv");
        var repeated = Path.Combine(dir, "Run3_b.csv");
        File.WriteAllText(good, Csv);
        File.WriteAllText(repeated, "TimeStamp,Flow [l],Flow [l]\n10:00:00.000,1,2\n");

        var host = await LoadFiles(Load("ImpulsePlugin.dll"), good, repeated);

        // Only the good file is hashed, and the rejected one is reported by a single info message.
        Assert.Equal(new[] { good }, host.Hashes.Select(h => h.FilePath));
        Assert.Contains("Header duplicates found", Assert.Single(host.Infos));
    }
}
