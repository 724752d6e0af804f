using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.DataFiles
{
    /// <summary>
    /// The method file (.psmethod): the text a method writes with <see cref="Method.Serialize"/>,
    /// "NAME=value" lines. The METHODID line (or, without one, the TECHNIQUE line) tells which
    /// technique reads the rest back with <see cref="Method.Deserialize"/>.
    /// </summary>
    public static class MethodFile2
    {
        public const string Extension = ".psmethod";

        public static void Serialize(Method method, TextWriter writer) => method.Serialize(writer);

        public static async Task SerializeAsync(Method method, TextWriter writer, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var text = new StringWriter())
            {
                method.Serialize(text);
                await writer.WriteAsync(text.ToString()).ConfigureAwait(false);
            }
        }

        public static Method FromStream(StreamReader reader) => Deserialize(reader.ReadToEnd());

        /// <summary>
        /// Writes the method to <paramref name="stream"/> (in <see cref="DataFile.DefaultEncoding"/>) and records
        /// <paramref name="filepath"/> as its file. The stream stays open when
        /// <paramref name="leaveOpen"/> is set. <paramref name="version"/> is the writing
        /// program's version; the text format does not store it.
        /// </summary>
        public static void Save(Method method, Stream stream, string filepath, bool leaveOpen, string version)
        {
            using (var writer = new StreamWriter(stream, DataFile.DefaultEncoding, 1024, leaveOpen))
                method.Serialize(writer);
            method.MethodFilename = filepath;
            method.SavedToFile = true;
        }

        /// <summary>
        /// Creates the method named in the contents and reads the contents into it.
        /// </summary>
        /// <exception cref="FormatException">The contents name no method.</exception>
        public static Method Deserialize(string contents)
        {
            string methodId = null, technique = null;
            string name = string.Empty, value = string.Empty;
            using (var reader = new StringReader(contents ?? string.Empty))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    ValueTextHelper.SplitKeyValue(line, ref name, ref value);
                    if (name == "METHODID" && methodId == null)
                        methodId = value.Trim();
                    else if (name == "TECHNIQUE" && technique == null)
                        technique = value.Trim();
                }
            }

            Method method;
            if (!string.IsNullOrEmpty(methodId))
                method = Method.FromMethodID(methodId);
            else if (!string.IsNullOrEmpty(technique))
                method = Method.FromTechniqueNumber(ValueTextHelper.ParseInt(technique));
            else
                throw new FormatException("The method file names no method (METHODID or TECHNIQUE line missing).");

            method.Deserialize(contents);
            return method;
        }
    }
}
