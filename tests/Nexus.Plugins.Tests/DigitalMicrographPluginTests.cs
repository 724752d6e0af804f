/*
 * Tests the DigitalMicrograph plug-in on DM3 and DM4 files written by ImageSamples. The tests
 * check the dataset and series built from the image, the frame's time, size, pixel size and bytes,
 * and the processor's trimming and normalising. A text file with a DM3 extension must be rejected
 * with a fixed message.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using OpenCvSharp;
using static Nexus.Plugins.Tests.CsvAndResultPluginHost;
using static Nexus.Plugins.Tests.ImageSamples;

namespace Nexus.Plugins.Tests;

public class DigitalMicrographPluginTests
{
    /// <summary>
    /// The two cases differ in file version, in the epoch-time flag passed to WriteDmImage, and in
    /// the expected milliseconds.
    /// </summary>
    [Theory]
    [InlineData(3, false, 0)]
    [InlineData(4, true, 250)]
    public async Task LoadsTheImageOfADmTagTree(int version, bool epochTime, int ms)
    {
        var file = Path.Combine(NewImageDir(), $"scan.dm{version}");
        WriteDmImage(file, version, epochTime);

        // The dataset name comes from the file name without its extension.
        var host = await LoadFiles(Load("DigitalMicrographPlugin.dll"), file);

        var set = Assert.Single(host.Sets);
        Assert.Equal("scan", set.Name);
        var signal = Assert.Single(set.Data);
        // The frames of one file make one series, named after the dataset.
        Assert.Equal("scan", signal.ParameterName);
        var frame = (Sig2Dt<Generic2DImage>)Assert.Single(Assert.IsType<Sig2Dts<Generic2DImage>>(signal.Signal).Value);
        Assert.Equal("HAADF", frame.Value.Name);
        // A lone frame of the folder layout is moved on by one second.
        Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 1, ms, DateTimeKind.Utc), frame.Time);
        // 4 columns by 3 rows.
        Assert.Equal((4UL, 3UL), (frame.Value.XDimension, frame.Value.YDimension));
        Assert.Equal((0.5, 0.25, "nm"), (frame.Value.PixelSizeX, frame.Value.PixelSizeY, frame.Value.PixelSizeUnitX));
        Assert.Equal(PixelBytes(), frame.Value.ImageBytes);
    }

    [Fact]
    public async Task ProcessorTrimsTheEstimatedOutliersAndNormalises()
    {
        var file = Path.Combine(NewImageDir(), "scan.dm3");
        WriteDmImage(file, 3);
        var plugin = Load("DigitalMicrographPlugin.dll");
        // Loads the file through the host first and takes the first frame of the first dataset.
        var frame = ((Sig2Dts<Generic2DImage>)(await LoadFiles(plugin, file)).Sets[0].Data[0].Signal).Value[0];

        using var mat = ((ISig2DProcessor)plugin.SignalProcessor()).ImagePreprocess(frame.Value);

        // 10 % trimmed on each side: 0 and 100 both become the low level, 900..1100 the high one.
        Assert.Equal((MatType.CV_16UC1, 3, 4), (mat.Type(), mat.Rows, mat.Cols));
        // The two lowest pixels both map to 0, and the third lands at 8192.
        Assert.Equal(new ushort[] { 0, 0, 8192 }, new[] { mat.At<ushort>(0, 0), mat.At<ushort>(0, 1), mat.At<ushort>(0, 2) });
        Assert.Equal(new ushort[] { 65535, 65535, 65535 }, new[] { mat.At<ushort>(2, 1), mat.At<ushort>(2, 2), mat.At<ushort>(2, 3) });
    }

    [Fact]
    public async Task RejectsADm3FileThatIsNoTagFile()
    {
        var file = Path.Combine(NewImageDir(), "notes.dm3");
        File.WriteAllText(file, "just some text, not a tag tree");

        // ThrowsAnyAsync accepts any exception type, so only the message is checked.
        var e = await Assert.ThrowsAnyAsync<Exception>(() => LoadFiles(Load("DigitalMicrographPlugin.dll"), file));

        Assert.Equal("This is an invalid DM3/DM4 file", e.Message);
    }
}
