/*
 * Writes and reads a session as one JSON object: a type name, the version of the writing library,
 * the editor method as an embedded string, and an array of measurements. SaveAsync streams each
 * measurement through its own writer and reports progress per measurement. It sets the file path
 * on the measurements only after the whole object is flushed. Load parses the whole file into a
 * JsonBag tree first, while LoadAsync reads token by token. Both build measurements with the
 * stored version, or with this library's version when none is stored.
 */
namespace CalnoRen.DataFiles
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Session file (.pssession): the measurements of a session, with their data sets, methods,
    /// curves and EIS data, and the method in the editor, as one JSON object written in
    /// <see cref="DataFile.DefaultEncoding"/>.
    /// </summary>
    public class SessionFile : DataFile
    {
        public const string SESSIONFILE_EXTENSION = ".pssession";
        public const string SESSIONFILE_RECOVERY = ".recovery";

        /// <summary>
        /// The names of the members become the JSON property names through ToString, so renaming a
        /// member changes the file format.
        /// </summary>
        private enum SessionKey
        {
            Type = 0,
            CoreVersion = 1,
            MethodForEditor = 2,
            Measurements = 3,
            Extra = 4,
        }

        public SessionFile()
        {
        }

        public SessionFile(Measurement[] measurements, Method methodForEditor, JsonBag extra)
        {
            Measurements = measurements;
            MethodForEditor = methodForEditor;
            Extra = extra;
        }

        /// <summary>The measurements held by the session.</summary>
        public Measurement[] Measurements { get; private set; }

        /// <summary>The method that was in the method editor.</summary>
        public Method MethodForEditor { get; private set; }

        /// <summary>Extra application data stored with the session (may be null).</summary>
        public JsonBag Extra { get; private set; }

        /// <summary>The version of the library that wrote the loaded file.</summary>
        public Version CoreVersion { get; private set; }

        /// <summary>
        /// Falls back to 1.0 when the assembly has no version.
        /// </summary>
        private static Version LibraryVersion => typeof(SessionFile).Assembly.GetName().Version ?? new Version(1, 0);

        /// <summary>
        /// Writes the session to the stream. progress gets true after each measurement written.
        /// </summary>
        public async Task SaveAsync(Stream fileStream, string filepath, CancellationToken cancellationToken, IProgress<bool> progress, bool leaveOpen)
        {
            // CloseOutput false leaves closing to the StreamWriter, whose leaveOpen argument
            // decides whether the caller's stream stays open.
            using (var sw = new StreamWriter(fileStream, DefaultEncoding, 4096, leaveOpen))
            using (var jw = new JsonTextWriter(sw) { CloseOutput = false })
            {
                await jw.WriteStartObjectAsync(cancellationToken).ConfigureAwait(false);
                await jw.WritePropertyNameAsync(SessionKey.Type.ToString(), cancellationToken).ConfigureAwait(false);
                // This is the full name of the runtime type, so a derived class writes its own
                // name.
                await jw.WriteValueAsync(GetType().ToString(), cancellationToken).ConfigureAwait(false);
                await jw.WritePropertyNameAsync(SessionKey.CoreVersion.ToString(), cancellationToken).ConfigureAwait(false);
                await jw.WriteValueAsync(LibraryVersion.ToString(), cancellationToken).ConfigureAwait(false);
                // With no editor method the property is left out, and both loaders then leave
                // MethodForEditor as it was.
                if (MethodForEditor != null)
                {
                    // The method is serialized to text first and stored as one JSON string, not as
                    // nested JSON.
                    using (var methodWriter = new StringWriter())
                    {
                        await MethodFile2.SerializeAsync(MethodForEditor, methodWriter, cancellationToken).ConfigureAwait(false);
                        await jw.WritePropertyNameAsync(SessionKey.MethodForEditor.ToString(), cancellationToken).ConfigureAwait(false);
                        await jw.WriteValueAsync(methodWriter.ToString(), cancellationToken).ConfigureAwait(false);
                    }
                }
                await jw.WritePropertyNameAsync(SessionKey.Measurements.ToString(), cancellationToken).ConfigureAwait(false);
                await jw.WriteStartArrayAsync(cancellationToken).ConfigureAwait(false);
                // A null Measurements array writes an empty array.
                foreach (var m in Measurements ?? new Measurement[0])
                {
                    // Cancellation is checked before each measurement as well as by each async
                    // write.
                    cancellationToken.ThrowIfCancellationRequested();
                    await jw.WriteStartObjectAsync(cancellationToken).ConfigureAwait(false);
                    await m.ToJsonWriterAsync(jw, cancellationToken).ConfigureAwait(false);
                    await jw.WriteEndObjectAsync(cancellationToken).ConfigureAwait(false);
                    // Each report marks one more measurement written, which lets a caller count
                    // progress against the number of measurements.
                    progress?.Report(true);
                }
                await jw.WriteEndArrayAsync(cancellationToken).ConfigureAwait(false);
                await jw.WriteEndObjectAsync(cancellationToken).ConfigureAwait(false);
                // Flushes the JSON writer's buffered text before the writers are disposed.
                await jw.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            // Reached only when every write succeeded, so a failed or cancelled save leaves the
            // earlier paths in place.
            foreach (var m in Measurements ?? new Measurement[0])
                m.SavedToFilePath = filepath;
        }

        /// <summary>Reads a session from the stream, through <see cref="JsonBag"/>s.</summary>
        public void Load(Stream fileStream)
        {
            JsonBag bag;
            using (var sr = new StreamReader(fileStream, DefaultEncoding, true, 4096, true))
            using (var jr = new JsonTextReader(sr) { CloseInput = false, DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                // An empty stream, or content that does not start with an object, is rejected.
                if (!jr.Read() || jr.TokenType != Newtonsoft.Json.JsonToken.StartObject)
                    throw new InvalidDataException("Not a session file.");
                // JObject.Load reads from the current StartObject to its end, so the whole session
                // is in memory before any measurement is built.
                bag = JsonBag.FromJObject(JObject.Load(jr));
            }
            // A missing or unparsable version falls back to this library's version.
            CoreVersion = bag.ContainsKey(SessionKey.CoreVersion.ToString()) && Version.TryParse(bag.GetValue<string>(SessionKey.CoreVersion.ToString()), out Version v) ? v : LibraryVersion;
            if (bag.ContainsKey(SessionKey.MethodForEditor.ToString()))
                MethodForEditor = MethodFile2.Deserialize(bag.GetValue<string>(SessionKey.MethodForEditor.ToString()));
            // Each element of the array becomes a Measurement built with that version; without the
            // property the session has no measurements.
            Measurements = bag.ContainsKey(SessionKey.Measurements.ToString())
                ? bag.GetValueArray<JsonBag>(SessionKey.Measurements.ToString()).Select(m => new Measurement(m, CoreVersion)).ToArray()
                : new Measurement[0];
        }

        /// <summary>Reads a session from the stream.</summary>
        public async Task LoadAsync(Stream fileStream, CancellationToken cancellationToken)
        {
            var measurements = new List<Measurement>();
            string methodString = null;
            // This default applies when no CoreVersion property comes before the measurements.
            CoreVersion = LibraryVersion;
            using (var sr = new StreamReader(fileStream, DefaultEncoding, true, 4096, true))
            using (var jr = new JsonTextReader(sr) { CloseInput = false, DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                if (!await jr.ReadAsync(cancellationToken).ConfigureAwait(false) || jr.TokenType != Newtonsoft.Json.JsonToken.StartObject)
                    throw new InvalidDataException("Not a session file.");
                // The loop ends at the closing EndObject, the first token that is not a property
                // name.
                while (await jr.ReadAsync(cancellationToken).ConfigureAwait(false) && jr.TokenType == Newtonsoft.Json.JsonToken.PropertyName)
                {
                    string key = (string)jr.Value;
                    if (key == SessionKey.CoreVersion.ToString())
                    {
                        // ReadAsStringAsync moves to the value and returns it as text; an
                        // unparsable version keeps the earlier value.
                        if (Version.TryParse(await jr.ReadAsStringAsync(cancellationToken).ConfigureAwait(false), out Version v))
                            CoreVersion = v;
                    }
                    else if (key == SessionKey.MethodForEditor.ToString())
                        methodString = await jr.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    else if (key == SessionKey.Measurements.ToString())
                    {
                        // Only steps onto the array start. The inner loop then reads one
                        // measurement object at a time and stops at EndArray.
                        await jr.ReadAsync(cancellationToken).ConfigureAwait(false); // StartArray
                        while (await jr.ReadAsync(cancellationToken).ConfigureAwait(false) && jr.TokenType == Newtonsoft.Json.JsonToken.StartObject)
                        {
                            // Each measurement gets the version seen so far. This is the file's
                            // version, because SaveAsync writes CoreVersion before Measurements.
                            measurements.Add(await Measurement.MeasurementFromJson(jr, CoreVersion, cancellationToken).ConfigureAwait(false));
                        }
                    }
                    else
                    {
                        // Moves onto the value of an unknown property, then skips it with any
                        // nested content.
                        await jr.ReadAsync(cancellationToken).ConfigureAwait(false);
                        await jr.SkipAsync(cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            // The method is parsed only after the reader is closed, and only when the file held
            // one.
            if (methodString != null)
                MethodForEditor = MethodFile2.Deserialize(methodString);
            // Replaces any earlier measurements; a file without the array gives an empty session.
            Measurements = measurements.ToArray();
        }
    }
}
