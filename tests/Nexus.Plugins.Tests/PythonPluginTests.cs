using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf;
using Nexus.Core.Config;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using SignalMessages;
using static Nexus.Plugins.Tests.CsvAndResultPluginHost;

namespace Nexus.Plugins.Tests;

public class PythonPluginTests
{
    /// <summary>
    /// Writes what a script run leaves in its environment's output folder: the .psr result, one
    /// image signal (.sigc) and the image's reference (.refc), all through the Nexus.Core protobuf classes.
    /// Returns the id the result is loaded by and the image id.
    /// </summary>
    private static (string, Guid) WriteScriptOutput(string root)
    {
        PythonFeatureConfig.Instance.ScriptEnvironmentsRootPath = root;
        var run = Guid.NewGuid().ToString("N");
        var output = Path.Combine(PythonFeatureConfig.Instance.ScriptEnvironmentsRootPath, run, PythonFeatureConfig.Instance.PythonEngineOutputFolder);
        var cache = SignalsConfig.Instance.CachePath;
        SignalsConfig.Instance.CachePath = Directory.CreateDirectory(output).FullName;

        var image = new Generic2DImage(Guid.NewGuid()) { Name = "mask", DataType = (uint)SupportedDataType.BYTE, XDimension = 2, YDimension = 2 };
        image.ImageBytes = new byte[] { 1, 2, 3, 4 };
        // Setting Signal writes the .sigc.
        new ExperimentSignal
        {
            ParameterName = "mask",
            Signal = new Sig2Dt<Generic2DImage> { Id = Guid.NewGuid(), Time = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), Value = image }
        };

        // The schema's result message has no field the parser reads; the script's own field 1 keeps
        // the file from being empty (the file hash reads size - 1 bytes).
        using (var psr = File.Create(Path.Combine(output, run + PythonFeatureConfig.Instance.PythonResultFileExtension)))
        {
            new FScriptExecutionResult().WriteTo(psr);
            var coded = new CodedOutputStream(psr);
            coded.WriteTag(1, WireFormat.WireType.LengthDelimited);
            coded.WriteString("done");
            coded.Flush();
        }
        SignalsConfig.Instance.CachePath = cache;
        return (run, image.Id);
    }

    [Fact]
    public async Task LoadsScriptResultWithItsImageSignalAndCopiesReferencesToCache()
    {
        var root = NewDir();
        var (run, imageId) = WriteScriptOutput(root);

        var host = await LoadFiles(Load("PythonPlugin.dll"), Path.Combine(root, run + ".PYTHONRESULT"));

        var set = Assert.Single(host.Sets);
        Assert.Equal(Guid.Parse(PythonFeatureConfig.Instance.PythonPluginId), set.Data.Single().Signal.PluginId);
        var signal = (Sig2Dt<Generic2DImage>)set.Data.Single().Signal;
        Assert.Equal(("mask", imageId, 2UL), (set.Data[0].ParameterName, signal.Value.Id, signal.Value.XDimension));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, signal.Value.ImageBytes);
    }

    [Fact]
    public async Task MissingReferenceFailsTheLoadWithoutDataset()
    {
        var root = NewDir();
        var (run, imageId) = WriteScriptOutput(root);
        File.Delete(Path.Combine(root, "psenvironments", run, "output", imageId.ToString("N") + ".refc"));

        var host = await LoadFiles(Load("PythonPlugin.dll"), Path.Combine(root, run + ".PYTHONRESULT"));

        Assert.Empty(host.Sets);
        Assert.Equal(ResultType.Error, Assert.Single(host.Results).Type);
    }
}
