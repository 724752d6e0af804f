// A data plug-in made for the tests: a ".nxt" file holds one dataset, a line each:
//   img;<UTC time>;<pixel size x>;<unit x>;<pixel size y>;<unit y>   -> a 2x2 image (Sig2Dt)
//   val;<UTC time>;<value>                                          -> a value of one Sig0Dts<double>
//   note;<text>                                                     -> the dataset's Note
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using Serilog;

namespace NexusTestPlugin;

/// <summary>
/// A data plug-in with a fixed Id and the name "Text". All parsing is done by TextParser, and
/// SignalProcessor returns null, so the plug-in has no signal processor.
/// </summary>
public class TextPlugin : INexusDataPlugin
{
    /// <summary>
    /// The logger is taken but not kept.
    /// </summary>
    public TextPlugin(ILogger log)
    {
    }

    /// <summary>
    /// The Id is a constant, so every dataset and signal the parser makes carries the same plug-in
    /// id from run to run.
    /// </summary>
    public Guid Id() => Guid.Parse("5d1f3c2a-7b8e-4f60-9a1d-2c3b4e5f6a70");

    public string Name() => "Text";

    public IDataParser Parser() => new TextParser(this);

    public ISignalProcessor SignalProcessor() => null;
}

internal class TextParser : IDataParser
{
    private readonly INexusDataPlugin _plugin;

    public TextParser(INexusDataPlugin plugin)
    {
        _plugin = plugin;
    }

    public INexusDataPlugin Plugin() => _plugin;

    public Dictionary<string, string> GetAvailableExtensions() => new() { { ".nxt", "Nexus test file" } };

    /// <summary>
    /// Only paths whose extension is exactly ".nxt" are kept; the comparison is case-sensitive, so
    /// "a.NXT" is not taken.
    /// </summary>
    List<string> IDataParser.CanParse(IEnumerable<string> files) => files.Where(x => Path.GetExtension(x) == ".nxt").ToList();

    /// <summary>
    /// Reads each file whole and makes one dataset from it, splitting every line on ';' and
    /// choosing the line kind by its first field. Nothing is caught here, so a bad time or number
    /// (FormatException) or a line with too few fields throws out of the whole call and returns no
    /// result for any file. The work is synchronous, and a completed task is returned.
    /// </summary>
    Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> files, IParserUIInteraction uii, IJobProgressHandler progressHandler, IState state)
    {
        var result = new ParsingResult { Result = new(), ParsedFilesHashes = new() };
        progressHandler.StartStep("parse", 0, files.Count());
        var done = 0;
        foreach (var file in files)
        {
            var dataset = new ExperimentDataSet(_plugin.Id()) { Id = Guid.NewGuid(), Name = Path.GetFileNameWithoutExtension(file), OriginalPath = file, Data = new() };
            var values = new List<ISigDt<double>>();
            // n numbers the images within this file only: it names them "image 0", "image 1" and
            // so on, and it seeds their pixel bytes.
            byte n = 0;
            foreach (var fields in File.ReadAllLines(file).Select(x => x.Split(';')))
            {
                // A note line skips the time parse, and a later note replaces an earlier one.
                if (fields[0] == "note")
                {
                    dataset.Note = fields[1];
                    continue;
                }
                // AssumeUniversal with AdjustToUniversal reads a time without a zone as UTC and
                // converts a time with a zone to UTC, so "2026-01-02T10:00:00Z" becomes 10:00 UTC.
                // Every line that is not a note reaches this parse.
                var time = DateTime.Parse(fields[1], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                if (fields[0] == "img")
                {
                    var image = new Generic2DImage(Guid.NewGuid())
                    {
                        Name = $"image {n}",
                        XDimension = 2,
                        YDimension = 2,
                        PixelSizeX = double.Parse(fields[2], CultureInfo.InvariantCulture),
                        PixelSizeUnitX = fields[3],
                        PixelSizeY = double.Parse(fields[4], CultureInfo.InvariantCulture),
                        PixelSizeUnitY = fields[5],
                    };
                    // Four bytes fill the 2x2 image. The first image holds 0,1,2,3 and the second
                    // holds 1,2,3,4, so the images of one file differ.
                    image.ImageBytes = new byte[] { n, (byte)(n + 1), (byte)(n + 2), (byte)(n + 3) };
                    n++;
                    dataset.Data.Add(new ExperimentSignal
                    {
                        ParameterName = image.Name,
                        Signal = new Sig2Dt<Generic2DImage> { Id = Guid.NewGuid(), PluginId = _plugin.Id(), Time = time, Value = image }
                    });
                }
                else
                {
                    // Any line kind other than note and img is taken as a value. The value is read
                    // in the invariant culture, so "1.5" parses and "1,5" does not.
                    values.Add(new Sig0Dt<double> { Id = Guid.NewGuid(), PluginId = _plugin.Id(), Time = time, Value = double.Parse(fields[2], CultureInfo.InvariantCulture) });
                }
            }
            // All values of the file go into one series named "value", added after the image
            // signals. A file with no value lines gets no series.
            if (values.Any())
                dataset.Data.Add(new ExperimentSignal { ParameterName = "value", Signal = new Sig0Dts<double> { Id = Guid.NewGuid(), PluginId = _plugin.Id(), Value = values } });

            result.Result.Add(dataset);
            // GetFileHash is not declared in this class, so the cast calls the interface's own
            // implementation; the hash is stored with the dataset id and the path.
            result.ParsedFilesHashes.Add(new DatasetHash { DatasetId = dataset.Id, Hash = ((IDataParser)this).GetFileHash(file), FilePath = file });
            // Progress counts files done: 1, 2, and so on, each reported with its path.
            progressHandler.Data.Report(++done, file);
        }
        result.IsSuccess = true;
        return Task.FromResult(result);
    }
}
