/*
 * Tests the Velox plug-in on .emd files, HDF5 files written through PureHDF by the ImageSamples
 * helpers. A file holding an image stack loads as one dataset named by the percent-decoded file
 * name, with the stack as one series named by its display. The tests also run the plug-in's
 * processor on several pixel types and check the frame-counter name used when an image has no
 * display. They cover the outcomes for unreadable image metadata and for a file that is not HDF5.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using OpenCvSharp;
using PureHDF;
using static Nexus.Plugins.Tests.CsvAndResultPluginHost;
using static Nexus.Plugins.Tests.ImageSamples;

namespace Nexus.Plugins.Tests;

public class VeloxPluginTests
{
    [Fact]
    public async Task LoadsAnImageStackAsOneSeriesNamedByItsDisplay()
    {
        // The %20 in the file name turns into a space in the set name.
        var file = Path.Combine(NewImageDir(), "sample%20one.emd");
        WriteEmd<ushort>(file, 2);

        var host = await LoadFiles(Load("VeloxPlugin.dll"), file);

        var set = Assert.Single(host.Sets);
        Assert.Equal("sample one", set.Name);
        var signal = Assert.Single(set.Data);
        Assert.Equal("HAADF", signal.ParameterName);
        // Two frames load as one Sig2Dts, while the single-frame files below load as a Sig2Dt.
        var frames = ((Sig2Dts<Generic2DImage>)signal.Signal).Value.OrderBy(x => x.Time).ToList();
        Assert.Equal(new[] { new DateTime(2026, 12, 13, 10, 0, 0), new DateTime(2026, 12, 13, 10, 0, 0, 500) }, frames.Select(x => x.Time));
        var image = frames[1].Value;
        Assert.Equal((4UL, 3UL, 1e-9, 2e-9, "m", 500.0), (image.XDimension, image.YDimension, image.PixelSizeX, image.PixelSizeY, image.PixelSizeUnitX, image.DurationMs));
        // Unlike the TIA frames, these pixel bytes keep their stored row order.
        Assert.Equal(PixelBytes(), image.ImageBytes);
    }

    [Theory]
    [InlineData(typeof(ushort))]
    [InlineData(typeof(short))]
    [InlineData(typeof(int))]
    [InlineData(typeof(float))]
    [InlineData(typeof(double))]
    public async Task ProcessorClampsToTheDisplayLevelsAndNormalises(Type pixelType)
    {
        var file = Path.Combine(NewImageDir(), "sample.emd");
        // WriteEmd is generic and the pixel type is known only at run time, so it is made concrete
        // through reflection; the arguments are the path, one frame and true.
        typeof(ImageSamples).GetMethod(nameof(WriteEmd))!.MakeGenericMethod(pixelType).Invoke(null, new object[] { file, 1, true });
        var plugin = Load("VeloxPlugin.dll");
        var frame = (Sig2Dt<Generic2DImage>)(await LoadFiles(plugin, file)).Sets[0].Data[0].Signal;

        using var mat = ((ISig2DProcessor)plugin.SignalProcessor()).ImagePreprocess(frame.Value);

        // Levels 200..900: 0, 100 and 200 end at 0, 900..1100 at 65535.
        Assert.Equal((MatType.CV_16UC1, 3, 4), (mat.Type(), mat.Rows, mat.Cols));
        // Every pixel type in the theory must give these same 16-bit values, so the clamping and
        // scaling cannot depend on the stored type.
        Assert.Equal(new ushort[] { 0, 0, 0, 9362 }, Enumerable.Range(0, 4).Select(c => mat.At<ushort>(0, c)));
        Assert.Equal(new ushort[] { 65535, 65535, 65535 }, Enumerable.Range(1, 3).Select(c => mat.At<ushort>(2, c)));
    }

    [Fact]
    public async Task NamesAnImageWithoutDisplayByItsFrameCounter()
    {
        var file = Path.Combine(NewImageDir(), "sample.emd");
        WriteEmd<ushort>(file, 1, withDisplay: false);

        var host = await LoadFiles(Load("VeloxPlugin.dll"), file);

        var signal = Assert.Single(Assert.Single(host.Sets).Data);
        Assert.Equal("Velox frame No 0", signal.ParameterName);
        var image = ((Sig2Dt<Generic2DImage>)signal.Signal).Value;
        Assert.Equal(PixelBytes(), image.ImageBytes);
        // With no display, both display levels stay null in the image's extended data.
        Assert.Equal("{\"DisplayLevelsRangeBegin\":null,\"DisplayLevelsRangeEnd\":null}", image.ExtendedData.Serialize());
    }

    [Fact]
    public async Task ReportsAnImageWhoseMetadataCannotBeRead()
    {
        var file = Path.Combine(NewImageDir(), "sample.emd");
        // The file holds only the 3 by 4 pixel dataset of one image, with nothing beside it in its
        // group.
        new H5File { ["Data"] = new H5Group { ["Image"] = new H5Group { [VeloxImage] = new H5Group { ["Data"] = new H5Dataset(Pixels, fileDims: new ulong[] { 3, 4 }) } } } }.Write(file);

        var host = await LoadFiles(Load("VeloxPlugin.dll"), file);

        Assert.Contains(host.Errors, e => e.Message == "Part of the dataset cannot be opened");
        Assert.Empty(host.Sets);
    }

    [Fact]
    public async Task RejectsAnEmdFileThatIsNoHdf5File()
    {
        var file = Path.Combine(NewImageDir(), "sample.emd");
        File.WriteAllText(file, "not an HDF5 file");

        // Unlike the other failures, which the host collects as errors, a file that is not HDF5
        // makes LoadFiles throw.
        await Assert.ThrowsAnyAsync<Exception>(() => LoadFiles(Load("VeloxPlugin.dll"), file));
    }
}
