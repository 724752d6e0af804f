using System.Globalization;
using System.Text;
using CyraVan.VeloxParser.Models;
using HDF5CSharp;
using HDF5CSharp.DataTypes;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;

namespace CyraVan.VeloxParser
{
    /// <summary>
    /// The halves of the parser its callers above use: the display names and level ranges from
    /// /Presentation/Displays/ImageDisplay, and one image signal per frame.
    /// </summary>
    internal partial class VeloxParser
    {
        /// <summary>
        /// Reads every "/Presentation/Displays/ImageDisplay/*" dataset (a JSON text stored as bytes)
        /// into _imagesDisplayData: its "dataPath" names the image group, "display.label" the name
        /// shown, "display.displayLevelsRange" the begin/end levels. A file without displays gives
        /// an empty list.
        /// </summary>
        private void GenerateImagesDisplayData(long fileId, Hdf5Element tree)
        {
            _imagesDisplayData = new List<ImageDisplayData>();

            var displays = tree.Children.FirstOrDefault(x => x.Name == "/Presentation")?
                .Children.FirstOrDefault(x => x.Name == "/Presentation/Displays")?
                .Children.FirstOrDefault(x => x.Name == "/Presentation/Displays/ImageDisplay");
            if (displays == null)
                return;

            foreach (var display in displays.Children)
            {
                var bytes = Hdf5.ReadDataset<byte>(fileId, display.Name);
                if (!bytes.success)
                    continue;

                var json = JsonParse(BytesToText(bytes.result.Cast<byte>()));
                _imagesDisplayData.Add(new ImageDisplayData
                {
                    Path = JsonValue(json, "dataPath"),
                    Name = JsonValue(json, "display", "label"),
                    DisplayLevelsRangeBegin = JsonNumber(json, "display", "displayLevelsRange", "begin"),
                    DisplayLevelsRangeEnd = JsonNumber(json, "display", "displayLevelsRange", "end")
                });
            }
        }

        /// <summary>
        /// One frame as a 2Dt image signal. Its metadata row (JSON text) gives the acquisition start
        /// ("Acquisition.AcquisitionStartDatetime.DateTime", Unix seconds), the frame time
        /// ("Scan.FrameTime", seconds; frame n is stamped n frame times after the start) and the
        /// pixel size ("BinaryResult.PixelSize.width/height", "BinaryResult.PixelUnitX/Y").
        /// </summary>
        private Sig2Dt<Generic2DImage> GetSignal<T>(T[,] array, byte[] metadata, byte dataType, int dataSize, ulong imageIndex, ImageDisplayData? imageParameters)
        {
            var meta = JsonParse(BytesToText(metadata));

            var frameTime = JsonNumber(meta, "Scan", "FrameTime") ?? 0;
            var start = DateTimeOffset.FromUnixTimeSeconds(
                (long)(JsonNumber(meta, "Acquisition", "AcquisitionStartDatetime", "DateTime") ?? 0)).UtcDateTime;

            return new Sig2Dt<Generic2DImage>
            {
                Id = Guid.NewGuid(),
                Time = start.AddSeconds(frameTime * imageIndex),
                Value = new Generic2DImage(Guid.NewGuid())
                {
                    Name = imageParameters?.Name,
                    DataType = ParserUtils.GetImageDataType(dataType, ((ISig2DProcessor)_plugin.SignalProcessor()).InternalTypesMapping),
                    YDimension = (ulong)array.GetLength(0),
                    XDimension = (ulong)array.GetLength(1),
                    ImageBytes = GetImageBytes(array, dataSize),
                    PixelSizeX = JsonNumber(meta, "BinaryResult", "PixelSize", "width") ?? 0,
                    PixelSizeY = JsonNumber(meta, "BinaryResult", "PixelSize", "height") ?? 0,
                    PixelSizeUnitX = JsonValue(meta, "BinaryResult", "PixelUnitX"),
                    PixelSizeUnitY = JsonValue(meta, "BinaryResult", "PixelUnitY"),
                    DurationMs = frameTime * 1000,
                    ExtendedData = new VeloxImageSettings
                    {
                        DisplayLevelsRangeBegin = imageParameters?.DisplayLevelsRangeBegin,
                        DisplayLevelsRangeEnd = imageParameters?.DisplayLevelsRangeEnd
                    }
                }
            };
        }

        /// <summary>The text stored in a zero-padded byte row.</summary>
        private static string BytesToText(IEnumerable<byte> bytes) =>
            Encoding.UTF8.GetString(bytes.TakeWhile(x => x != 0).ToArray());

        /// <summary>The member at the path of a parsed JSON object as text; null when absent.</summary>
        private static string? JsonValue(object? json, params string[] path)
        {
            foreach (var name in path)
            {
                if (json is not IDictionary<string, object> members || !members.TryGetValue(name, out json))
                    return null;
            }

            return Convert.ToString(json, CultureInfo.InvariantCulture);
        }

        /// <summary>The member at the path as a number (Velox writes numbers as text); null when absent.</summary>
        private static double? JsonNumber(object? json, params string[] path) =>
            double.TryParse(JsonValue(json, path), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;
    }

    internal static class ArrayExtensions
    {
        /// <summary>The rows of a two-dimensional array: row i holds [i, 0..columns-1].</summary>
        public static T[][] ToArrayOfRows<T>(this T[,] array)
        {
            var rows = new T[array.GetLength(0)][];
            for (var i = 0; i < rows.Length; i++)
            {
                rows[i] = new T[array.GetLength(1)];
                for (var j = 0; j < rows[i].Length; j++)
                    rows[i][j] = array[i, j];
            }

            return rows;
        }
    }
}
