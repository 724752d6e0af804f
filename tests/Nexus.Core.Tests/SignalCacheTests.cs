/*
 * Checks the file cache of experiment signals. Setting Signal on an ExperimentSignal writes a
 * .sigc file, with images in separate reference files, and DotNetFileDriver reads them back by id
 * or by cache name. Series come back sorted by time, nullable values keep their nulls, and a
 * signal kind with no file form throws before anything is written. The last test reads a protobuf
 * Python result from the engine's output folder by environment and id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Protobuf;
using Nexus.Core.Config;
using Nexus.Core.SharedFileDriver;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Tests;

public class SignalCacheTests
{
    private static readonly DateTime T0 = new(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Builds a 2×1 image whose four bytes come from seed: seed 7 gives 7, 0, 8, 0, which the
    /// read-back checks.
    /// </summary>
    private static Generic2DImage Image(byte seed)
    {
        var img = new Generic2DImage(Guid.NewGuid())
        {
            Name = "frame" + seed, DataType = 1000210, XDimension = 2, YDimension = 1,
            PixelSizeX = 0.5, PixelSizeY = 0.25, PixelSizeUnitX = "nm", PixelSizeUnitY = "nm", DurationMs = 12.5
        };
        img.ImageBytes = new byte[] { seed, 0, (byte)(seed + 1), 0 };
        return img;
    }

    [Fact]
    public void Sig0DtsWritesSigcAndReadsBackSortedWithNulls()
    {
        TestFolders.Init();
        // Signal comes last in the initializer; the file exists straight after construction and
        // holds the note, name and unit too.
        var es = new ExperimentSignal
        {
            Note = "n", ParameterName = "current", UnitOfMeasurement = "A",
            Signal = new Sig0Dts<double?>
            {
                Id = Guid.NewGuid(), PrecisionsDigits = 3,
                Value = new List<ISigDt<double?>>
                {
                    new Sig0Dt<double?> { Time = T0.AddSeconds(2), Value = 2.25 },
                    new Sig0Dt<double?> { Time = T0, Value = null },
                }
            }
        };
        Assert.True(File.Exists(es.CacheName));
        Assert.EndsWith(".sigc", es.CacheName);

        // Reads the file back by the signal's id alone.
        var back = DotNetFileDriver.FileToSignal(es.Signal.Id);

        Assert.Equal(("n", "current", "A"), (back.Note, back.ParameterName, back.UnitOfMeasurement));
        var sig = Assert.IsType<Sig0Dts<double?>>(back.Signal);
        Assert.Equal(3, sig.PrecisionsDigits);
        // Samples were given at 2 s then 0 s; the read-back is ordered by time, and the null value
        // stays null.
        Assert.Equal(new[] { T0, T0.AddSeconds(2) }, sig.Value.Select(x => x.Time));
        Assert.Equal(new double?[] { null, 2.25 }, sig.Value.Select(x => x.Value));
    }

    [Fact]
    public void ImageSignalsKeepTheirImagesAndRefcBytes()
    {
        TestFolders.Init();
        var single = new ExperimentSignal { ParameterName = "HAADF", Signal = new Sig2Dt<Generic2DImage> { Id = Guid.NewGuid(), Time = T0, Value = Image(7) } };
        var frames = new List<ISigDt<Generic2DImage>>
        {
            new Sig2Dt<Generic2DImage> { Time = T0.AddSeconds(1), Value = Image(20) },
            new Sig2Dt<Generic2DImage> { Time = T0, Value = Image(10) },
        };
        var series = new ExperimentSignal { Signal = new Sig2Dts<Generic2DImage> { Id = Guid.NewGuid(), Value = frames } };
        // Each frame of the series has its own reference file on disk.
        Assert.All(series.CacheRefs, r => Assert.True(File.Exists(r)));
        Assert.EndsWith(SignalsConfig.Instance.ReferenceFileExtension, single.CacheRefs.Single());

        // This time the file is read by its cache name rather than by id.
        var one = Assert.IsType<Sig2Dt<Generic2DImage>>(DotNetFileDriver.FileToSignal(single.CacheName).Signal);
        Assert.Equal(T0, one.Time);
        // The image keeps its own Guid through the round trip.
        Assert.Equal(((Sig2Dt<Generic2DImage>)single.Signal).Value.Id, one.Value.Id);
        Assert.Equal(new byte[] { 7, 0, 8, 0 }, one.Value.ImageBytes);
        // Name, data type, dimensions, pixel size, unit and duration all come back, typed as uint,
        // ulong and double.
        Assert.Equal(("frame7", 1000210u, 2ul, 1ul, 0.5, "nm", 12.5),
            (one.Value.Name, one.Value.DataType, one.Value.XDimension, one.Value.YDimension, one.Value.PixelSizeX, one.Value.PixelSizeUnitX, one.Value.DurationMs));

        var many = Assert.IsType<Sig2Dts<Generic2DImage>>(DotNetFileDriver.FileToSignal(series.CacheName).Signal);
        // Frames given at 1 s then 0 s come back 0 s first, so frame10 comes before frame20.
        Assert.Equal(new[] { "frame10", "frame20" }, many.Value.Select(x => x.Value.Name));
        Assert.Equal(new byte[] { 20, 0, 21, 0 }, many.Value[1].Value.ImageBytes);
        // SignalReferences lists the same files as CacheRefs, compared after sorting because order
        // may differ.
        Assert.Equal(DotNetFileDriver.SignalReferences(series).OrderBy(x => x), series.CacheRefs.OrderBy(x => x));
    }

    [Fact]
    public void SignalKindsWithoutFileFormThrowAndWriteNothing()
    {
        TestFolders.Init();
        var id = Guid.NewGuid();
        // A single Sig0D has no file form, so setting it as Signal throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new ExperimentSignal { Signal = new Sig0D<double> { Id = id, Value = 1 } });
        // No .sigc named by the id in N format exists, so the throw happens before any writing.
        Assert.False(File.Exists(Path.Combine(SignalsConfig.Instance.CachePath, id.ToString("N") + ".sigc")));
    }

    [Fact]
    public void PythonResultIsReadByEnvironmentAndId()
    {
        var id = Guid.NewGuid();
        var env = "env-" + id.ToString("N");
        // The output folder is relative: the result sits in output/<env>/ under the working folder.
        var dir = Directory.CreateDirectory(Path.Combine(PythonFeatureConfig.Instance.PythonEngineOutputFolder, env)).FullName;
        try
        {
            // Writes an empty FScriptExecutionResult message with protobuf, named by the id and
            // the configured result extension.
            using (var psr = File.Create(Path.Combine(dir, id.ToString("N") + PythonFeatureConfig.Instance.PythonResultFileExtension)))
                new SignalMessages.FScriptExecutionResult().WriteTo(psr);
            Assert.NotNull(DotNetFileDriver.ReadPythonResult(env, id));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
