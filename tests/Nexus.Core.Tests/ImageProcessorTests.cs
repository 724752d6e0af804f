/*
 * Tests the default image helpers of ISig2DProcessor on a small known image. A minimal processor
 * implements only the required members, and the test drives the helpers through the interface: raw
 * bytes become a Mat, then trimming, normalising and resizing are checked. A second test checks
 * that bad sizes and bad type codes are refused.
 */
using System;
using System.Linq;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types.Base;
using OpenCvSharp;

namespace Nexus.Core.Tests;

public class ImageProcessorTests
{
    /// <summary>A plug-in's processor that keeps every default of ISig2DProcessor.</summary>
    private class Processor : ISig2DProcessor
    {
        /// <summary>
        /// Explicit implementation returning an empty id, since none of these tests reads the
        /// plug-in id.
        /// </summary>
        Guid ISignalProcessor.PluginId() => Guid.Empty;
        public IGenericSignal Process(IGenericSignal rawSignal) => rawSignal;
        public IExtendedData ExtendedDataActivator() => null;
        /// <summary>
        /// Maps every data type byte to CV_16UC1, so any type code built from this mapping yields a
        /// 16-bit single-channel Mat.
        /// </summary>
        public MatType InternalTypesMapping(byte dataType) => MatType.CV_16UC1;
        public Mat ImagePreprocess(Generic2DImage image) => null;
    }

    private static ushort[] Pixels(Mat m)
    {
        // Copies the Mat row by row into a flat array, so a 2 x 5 image gives 10 values in
        // row-major order.
        m.GetArray(out ushort[] data);
        return data;
    }

    [Fact]
    public void RawBytesToMat_TrimOutliers_Normalize_Resize()
    {
        ISig2DProcessor p = new Processor();
        // 2 rows x 5 columns of 16-bit pixels 0, 100, ..., 900.
        var raw = Enumerable.Range(0, 10).SelectMany(i => BitConverter.GetBytes((ushort)(i * 100))).ToArray();
        // Builds the uint type code from data type byte 1 and the processor's mapping;
        // CreateMatFromRawData decodes the Mat type from this code.
        uint type = ParserUtils.GetImageDataType(1, p.InternalTypesMapping);

        // BitConverter wrote the pixels in machine byte order, so 20 bytes fill the 2 x 5 image
        // and the last pixel reads back as 900.
        using var mat = p.CreateMatFromRawData(raw, 2, 5, type);
        Assert.Equal((2, 5, MatType.CV_16UC1), (mat.Rows, mat.Cols, mat.Type()));
        Assert.Equal(900, Pixels(mat)[9]);

        // 10% from each end: the lowest pixel rises to the 2nd value, the highest falls to the 9th.
        using var trimmed = p.TrimOutliersIndexBased(mat, 10, 10);
        Assert.Equal(new ushort[] { 100, 100, 200, 300, 400, 500, 600, 700, 800, 800 }, Pixels(trimmed));

        // A lower bound of 250 and no upper bound: 0, 100 and 200 are raised to 250, while 300 is
        // left alone.
        using var bounded = p.TrimOutliersPixelsValueBased(mat, 250, null);
        Assert.Equal(new ushort[] { 250, 250, 250, 300 }, Pixels(bounded).Take(4));

        // Stretches the trimmed range 100..800 over the whole 16-bit range, so the minimum becomes
        // 0 and the maximum 65535.
        using var norm = p.Normalize(trimmed);
        var n = Pixels(norm);
        Assert.Equal((0, 65535), (n.Min(), n.Max()));

        // Fitting 5 x 2 into 4 x 4 gives 4 x 1: the width limit decides, and the height shrinks
        // with it instead of being stretched to 4.
        using var small = p.ImageResize(mat, 4, 4);
        Assert.Equal((4, 1), (small.Width, small.Height));
    }

    [Fact]
    public void RawDataOfWrongSizeOrTypeCodeIsRefused()
    {
        ISig2DProcessor p = new Processor();
        // Three bytes cannot fill a 1 x 2 image under this type code, so the raw data is rejected
        // before any Mat is built.
        Assert.Throws<ArgumentException>(() => p.CreateMatFromRawData(new byte[3], 1, 2, 1000210));
        // Two kinds of failure are checked: the code 210 is refused as an argument error, while
        // 1000990 reaches an unimplemented branch.
        Assert.Throws<ArgumentException>(() => ParserUtils.GetMatType(210));
        Assert.Throws<NotImplementedException>(() => ParserUtils.GetMatType(1000990));
    }
}
