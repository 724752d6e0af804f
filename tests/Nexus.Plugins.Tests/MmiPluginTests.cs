/*
 * Tests the MMI plug-in on CSV files whose first header row names the channel and whose second row
 * names the quantity. The two header cells are joined into the signal name and the quantity sets
 * the unit. A column with an empty quantity gets no signal, and the text null gives a missing
 * value. A row time in another format makes the whole load fail with one error result.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Signals.Types;
using static Nexus.Plugins.Tests.CsvAndResultPluginHost;

namespace Nexus.Plugins.Tests;

public class MmiPluginTests
{
    /// <summary>
    /// The first data row fills both channels, the second leaves Ch2 as the text null, and No
    /// Module has no quantity in the second header row.
    /// </summary>
    internal const string Csv =
        "Time,Ch1,Ch2,No Module\n" +
        ",Voltage,Current,\n" +
        "2026-12-13 10:00:00.000000,1.5,0.25,\n" +
        "2026-12-13 10:00:01.500000,1.75,null,\n";

    [Fact]
    public async Task LoadsTwoHeaderRowsIntoOneSignalPerColumn()
    {
        var file = Path.Combine(NewDir(), "cell.csv");
        File.WriteAllText(file, Csv);

        var host = await LoadFiles(Load("MmiPlugin.dll"), file);

        var set = Assert.Single(host.Sets);
        // The dataset is named by the file name, extension included.
        Assert.Equal("cell.csv", set.Name);
        Assert.Equal(new[] { ("Ch1 Voltage", "V"), ("Ch2 Current", "A") }, set.Data.Select(s => (s.ParameterName, s.UnitOfMeasurement)));
        var ch1 = (Sig0Dts<float?>)set.Data[0].Signal;
        Assert.Equal(new float?[] { 1.5f, 1.75f }, ch1.Value.Select(v => v.Value));
        // Row times come back with DateTimeKind.Utc, keeping the 1.5 s fraction.
        Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 1, 500, DateTimeKind.Utc), ch1.Value[1].Time);
        Assert.Null(((Sig0Dts<float?>)set.Data[1].Signal).Value[1].Value);
    }

    [Fact]
    public async Task ColumnAfterAnIgnoredOneKeepsItsValues()
    {
        var file = Path.Combine(NewDir(), "cell.csv");
        // Here the ignored column comes before Ch1, so Ch1's value must still be taken from the
        // third cell.
        File.WriteAllText(file, "Time,No Module,Ch1\n,,Voltage\n2026-12-13 10:00:00.000000,,1.5\n");

        var host = await LoadFiles(Load("MmiPlugin.dll"), file);

        var signal = Assert.Single(Assert.Single(host.Sets).Data);
        Assert.Equal(1.5f, Assert.Single(((Sig0Dts<float?>)signal.Signal).Value).Value);
    }

    [Fact]
    public async Task RowTimeInAnotherFormatFailsTheLoad()
    {
        var file = Path.Combine(NewDir(), "cell.csv");
        File.WriteAllText(file, Csv + "13/12/2026 10:00:02,2,1,\n");

        var host = await LoadFiles(Load("MmiPlugin.dll"), file);

        // One badly formatted row drops the whole file rather than just that row.
        Assert.Empty(host.Sets);
        Assert.Equal(ResultType.Error, Assert.Single(host.Results).Type);
    }
}
