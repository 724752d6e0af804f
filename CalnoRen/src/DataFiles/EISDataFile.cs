/*
 * Saves one EISData as a JSON object holding a version string and a nested object that the EIS
 * data writes itself. Reading finds that nested object by scanning the top-level properties. Both
 * directions leave the caller's stream open, and Save records the file path on the data only once
 * writing is done.
 */
namespace CalnoRen.DataFiles
{
    using System.IO;
    using System.Threading;
    using Newtonsoft.Json;
    using CalnoRen.Plottables;

    /// <summary>
    /// EIS data file: one JSON object holding the version of the program that wrote it and the
    /// EIS data, written in <see cref="DataFile.DefaultEncoding"/>.
    /// </summary>
    public class EISDataFile : DataFile
    {
        public const string EIS_DISPLAY_EXTENSION = ".pseis";
        private const string VersionKey = "Version";
        private const string EISDataKey = "EISData";

        public static void Save(string version, EISData eisData, Stream fileStream, string filepath)
        {
            // CloseOutput false together with leaveOpen true keeps the caller's stream open;
            // disposing the writers flushes the text.
            using (var sw = new StreamWriter(fileStream, DefaultEncoding, 4096, true))
            using (var jw = new JsonTextWriter(sw) { CloseOutput = false })
            {
                jw.WriteStartObject();
                jw.WritePropertyName(VersionKey);
                jw.WriteValue(version);
                jw.WritePropertyName(EISDataKey);
                // The EIS data writes only its own properties, so the object around them is opened
                // and closed here.
                jw.WriteStartObject();
                // Runs the async writer synchronously by blocking until it finishes.
                eisData.ToJsonWriterAsync(jw, CancellationToken.None).GetAwaiter().GetResult();
                jw.WriteEndObject();
                jw.WriteEndObject();
            }
            eisData.SavedToFilePath = filepath;
        }

        public static EISData FromStream(Stream fileStream)
        {
            using (var sr = new StreamReader(fileStream, DefaultEncoding, true, 4096, true))
            using (var jr = new JsonTextReader(sr) { CloseInput = false, DateParseHandling = DateParseHandling.None })
            {
                EISData result = null;
                // The content must start with an object; an empty stream fails this check too.
                if (!jr.Read() || jr.TokenType != Newtonsoft.Json.JsonToken.StartObject)
                    throw new InvalidDataException("Not an EIS data file.");
                while (jr.Read() && jr.TokenType == Newtonsoft.Json.JsonToken.PropertyName)
                {
                    string key = (string)jr.Value;
                    // Moves to the value. Other properties, the version among them, are skipped
                    // whole.
                    jr.Read();
                    if (key == EISDataKey && jr.TokenType == Newtonsoft.Json.JsonToken.StartObject)
                        result = EISData.ReadJsonAsync(jr, typeof(EISDataFile).Assembly.GetName().Version, false, CancellationToken.None, null).GetAwaiter().GetResult();
                    else
                        jr.Skip();
                }
                // A file without an EISData object throws instead of returning null.
                if (result == null)
                    throw new InvalidDataException("No EIS data in the file.");
                return result;
            }
        }
    }
}
