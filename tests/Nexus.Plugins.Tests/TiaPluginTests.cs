/*
 * Tests the TIA plug-in on a .ser series file and its companion .emi, both written by the
 * ImageSamples helpers. The .emi is found by dropping the _1 suffix from the .ser name, and its
 * times and pixel sizes are applied to each frame. The tests also run the plug-in's signal
 * processor on a loaded frame, and check how a missing .emi or a file that is not a series is
 * reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using OpenCvSharp;
using static Nexus.Plugins.Tests.CsvAndResultPluginHost;
using static Nexus.Plugins.Tests.ImageSamples;

namespace Nexus.Plugins.Tests;

public class TiaPluginTests
{
    /// <summary>
    /// Writes the .emi and a .ser with the given number of frames into a fresh image folder, and
    /// returns the .ser path, the only file given to the plug-in.
    /// </summary>
    private static string WriteSeries(int frames)
    {
        var dir = NewImageDir();
        WriteEmi(Path.Combine(dir, "10.00.00 Scan.emi"), "STEM 200 kV", "2026-12-13 10:00:00", 0.5);
        var ser = Path.Combine(dir, "10.00.00 Scan_1.ser");
        WriteSer(ser, frames);
        return ser;
    }

    [Fact]
    public async Task LoadsEachFrameOfASerWithTheTimesOfItsEmi()
    {
        var host = await LoadFiles(Load("TiaPlugin.dll"), WriteSeries(2));

        var set = Assert.Single(host.Sets);
        // The set name drops the leading time and the _1 suffix from the file name.
        Assert.Equal("Scan", set.Name);
        var frames = set.Data.Select(x => (Sig2Dt<Generic2DImage>)x.Signal).OrderBy(x => x.Time).ToList();
        Assert.Equal(new[] { "Scan", "Scan" }, set.Data.Select(x => x.ParameterName));
        Assert.Equal(new[] { new DateTime(2026, 12, 13, 10, 0, 0), new DateTime(2026, 12, 13, 10, 0, 0, 500) }, frames.Select(x => x.Time));
        // The frame is 4 pixels wide and 3 rows high, so each row is 8 bytes of PixelBytes();
        // Skip(16), Skip(8).Take(8) and Take(8) below are stored rows three, two and one.
        Assert.Equal((4UL, 3UL, 2e-9, 3e-9, 500.0), (frames[0].Value.XDimension, frames[0].Value.YDimension, frames[0].Value.PixelSizeX, frames[0].Value.PixelSizeY, frames[0].Value.DurationMs));
        // Rows come bottom-up: the last stored row is the first.
        Assert.Equal(PixelBytes().Skip(16).Concat(PixelBytes().Skip(8).Take(8)).Concat(PixelBytes().Take(8)), frames[0].Value.ImageBytes);
    }

    [Fact]
    public async Task ProcessorNormalisesAFrame()
    {
        var plugin = Load("TiaPlugin.dll");
        var frame = (Sig2Dt<Generic2DImage>)(await LoadFiles(plugin, WriteSeries(1))).Sets[0].Data[0].Signal;

        using var mat = ((ISig2DProcessor)plugin.SignalProcessor()).ImagePreprocess(frame.Value);

        // Because loading reversed the rows, row 2 of the Mat holds the first stored row, and the
        // two probed pixels end at the two ends of the 16-bit range.
        Assert.Equal((MatType.CV_16UC1, 3, 4), (mat.Type(), mat.Rows, mat.Cols));
        Assert.Equal((ushort)0, mat.At<ushort>(2, 0));
        Assert.Equal((ushort)65535, mat.At<ushort>(0, 3));
    }

    [Fact]
    public async Task SkipsASerWhoseEmiIsMissing()
    {
        var ser = Path.Combine(NewImageDir(), "10.00.00 Scan_1.ser");
        WriteSer(ser, 1);

        var host = await LoadFiles(Load("TiaPlugin.dll"), ser);

        Assert.Empty(host.Sets);
        // The .emi looked for is the .ser name without its _1 suffix.
        Assert.EndsWith("10.00.00 Scan.emi' was not found.", Assert.Single(host.Errors).Message);
    }

    [Fact]
    public async Task ReportsASerFileThatIsNoSeries()
    {
        var ser = Path.Combine(NewImageDir(), "10.00.00 Scan_1.ser");
        File.WriteAllText(ser, "not a series file");

        var host = await LoadFiles(Load("TiaPlugin.dll"), ser);

        Assert.Empty(host.Sets);
        // A file that is not a series gives a general error first and the reader's own message
        // second.
        Assert.Equal("Part of the dataset cannot be opened", host.Errors[0].Message);
        Assert.Contains("Wrong byte order.", Assert.Single(host.Errors.Skip(1)).Message);
    }
}
