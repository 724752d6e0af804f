using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen.DataFiles;
using Newtonsoft.Json;

namespace CalnoRen
{
    /// <summary>
    /// Helpers that write one JSON property (or, with an empty name, one array element) to a JsonWriter.
    /// </summary>
    public static class JsonWriteHelpers
    {
        private static async Task WriteNameAsync(JsonWriter jw, string name, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrEmpty(name))
                await jw.WritePropertyNameAsync(name, cancellationToken).ConfigureAwait(false);
        }

        public static async Task WriteObjectAsync(JsonWriter jw, string name, Func<JsonWriter, CancellationToken, Task> writeContent, CancellationToken cancellationToken)
        {
            await WriteNameAsync(jw, name, cancellationToken).ConfigureAwait(false);
            await jw.WriteStartObjectAsync(cancellationToken).ConfigureAwait(false);
            await writeContent(jw, cancellationToken).ConfigureAwait(false);
            await jw.WriteEndObjectAsync(cancellationToken).ConfigureAwait(false);
        }

        public static async Task WriteArrayAsync(JsonWriter jw, string name, Func<JsonWriter, CancellationToken, Task> writeItems, CancellationToken cancellationToken)
        {
            await WriteNameAsync(jw, name, cancellationToken).ConfigureAwait(false);
            await jw.WriteStartArrayAsync(cancellationToken).ConfigureAwait(false);
            await writeItems(jw, cancellationToken).ConfigureAwait(false);
            await jw.WriteEndArrayAsync(cancellationToken).ConfigureAwait(false);
        }

        public static async Task WritePropertyAsync<T>(JsonWriter jw, string name, T value, CancellationToken cancellationToken)
        {
            await WriteNameAsync(jw, name, cancellationToken).ConfigureAwait(false);
            await WriteAnyAsync(jw, value, cancellationToken).ConfigureAwait(false);
        }

        public static Task WritePropertyValueAsync<T>(JsonWriter jw, string name, T value, CancellationToken cancellationToken) => WritePropertyAsync(jw, name, value, cancellationToken);

        public static Task WritePropertyNameAsync<T>(JsonWriter jw, string name, T value, CancellationToken cancellationToken) => WritePropertyAsync(jw, name, value, cancellationToken);

        public static Task WritePropertyNameAsync(JsonWriter jw, string name, Func<JsonWriter, CancellationToken, Task> writeContent, CancellationToken cancellationToken) => WriteArrayAsync(jw, name, writeContent, cancellationToken);

        /// <summary>
        /// Writes one value through its own writer, which writes a complete object.
        /// </summary>
        public static Task WriteRawValueAsync(JsonWriter jw, string name, Func<JsonWriter, CancellationToken, Task> writeContent, CancellationToken cancellationToken) => WriteObjectAsync(jw, name, writeContent, cancellationToken);

        public static Task WriteBagAsync(JsonWriter jw, string name, JsonBag bag, CancellationToken cancellationToken) => WritePropertyAsync(jw, name, bag, cancellationToken);

        public static Task WriteValuesAsync<T>(JsonWriter jw, string name, IEnumerable<T> values, CancellationToken cancellationToken) => WritePropertyAsync(jw, name, values, cancellationToken);

        /// <summary>
        /// Writes a value: null, a bag as an object, any other enumeration (not a string) as an
        /// array, anything else as a plain JSON value.
        /// </summary>
        private static async Task WriteAnyAsync(JsonWriter jw, object value, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            switch (value)
            {
                case null:
                    await jw.WriteNullAsync(cancellationToken).ConfigureAwait(false);
                    break;
                case IDictionary<string, object> bag:
                    await jw.WriteStartObjectAsync(cancellationToken).ConfigureAwait(false);
                    foreach (var kv in bag)
                    {
                        await jw.WritePropertyNameAsync(kv.Key, cancellationToken).ConfigureAwait(false);
                        await WriteAnyAsync(jw, kv.Value, cancellationToken).ConfigureAwait(false);
                    }
                    await jw.WriteEndObjectAsync(cancellationToken).ConfigureAwait(false);
                    break;
                case string s:
                    await jw.WriteValueAsync(s, cancellationToken).ConfigureAwait(false);
                    break;
                case byte[] bytes:
                    // Bytes are written as one base64 string (read back with ReadAsBytesAsync).
                    await jw.WriteValueAsync(bytes, cancellationToken).ConfigureAwait(false);
                    break;
                case IEnumerable items:
                    await jw.WriteStartArrayAsync(cancellationToken).ConfigureAwait(false);
                    foreach (object item in items)
                        await WriteAnyAsync(jw, item, cancellationToken).ConfigureAwait(false);
                    await jw.WriteEndArrayAsync(cancellationToken).ConfigureAwait(false);
                    break;
                case Enum e:
                    await jw.WriteValueAsync(Convert.ToInt64(e), cancellationToken).ConfigureAwait(false);
                    break;
                default:
                    await jw.WriteValueAsync(value, cancellationToken).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>Extension form of <see cref="WritePropertyAsync"/>.</summary>
        public static Task WriteToObjectAsync<T>(this JsonWriter jw, string name, T value, CancellationToken cancellationToken) => WritePropertyAsync(jw, name, value, cancellationToken);
    }
}
