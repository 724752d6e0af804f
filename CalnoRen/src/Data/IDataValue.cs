using System.Threading;
using CalnoRen.DataFiles;

namespace CalnoRen.Data
{
    /// <summary>
    /// A single data value with value and <see cref="string"/> overloads.
    /// </summary>
    public interface IDataValue
    {
        /// <summary>
        /// A double version of this data value.
        /// </summary>
        double Value { get; set; }

        /// <summary>
        /// A text version of this data value.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// A formatted <see cref="string"/> version of the current <see cref="Value"/>.
        /// </summary>
        /// <returns>
        /// The formatted value.
        /// </returns>
        string GetFormattedValue();

        /// <summary>
        /// Converts the current instance into a <see cref="CalnoRen.DataFiles.JsonBag"/> for serialisation/storage.
        /// </summary>
        /// <returns>
        /// A <see cref="CalnoRen.DataFiles.JsonBag"/> of the current instance.
        /// </returns>
        JsonBag ToJsonBag();

        /// <summary>
        /// Converts the current instance to a JSON representation in the <see cref="Newtonsoft.Json.JsonWriter"/>.
        /// </summary>
        /// <param name="jw">
        /// The writer the current instance should be written to.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/>.
        /// </param>
        System.Threading.Tasks.Task ToJsonWriter(Newtonsoft.Json.JsonWriter jw, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a copy of the <see cref="IDataValue"/>
        /// </summary>
        /// <returns>
        /// A copy of the current instance.
        /// </returns>
        IDataValue Copy();
    }
}
