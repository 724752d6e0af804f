/*
 * Holds a number with an optional text and converts it to and from JSON, either as a JsonBag or
 * through a streaming Newtonsoft reader and writer. Both paths use the names of ValueTypeKind.V
 * and ValueTypeKind.T as keys, and writing skips the text key when the text is null or empty.
 */
using Newtonsoft.Json;
using CalnoRen.DataFiles;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Data
{
    public struct GenericValue : IDataValue
    {
        public GenericValue(double value)
        {
            // A struct constructor must assign every field before property setters may run, so the
            // whole struct is cleared first.
            this = default(GenericValue);
            Value = value;
        }

        public GenericValue(double value, string text)
        {
            this = default(GenericValue);
            Value = value;
            Text = text;
        }

        public GenericValue(JsonBag bag, Version coreVersion)
        {
            this = default(GenericValue);
            Value = bag.GetValue<double>(ValueTypeKind.V.ToString());
            Text = bag.GetValue<string>(ValueTypeKind.T.ToString());
        }

        public static async Task<IDataValue> GenericValueFromJson(JsonReader jr)
        {
            // Starting from default means a missing number reads as 0 and a missing text stays
            // null.
            var label = default(GenericValue);
            // The lambda writes into the captured local, so the label returned after the await
            // holds the values set while reading.
            await JsonReaderExtensions.ReadEnumPropertiesAsync<ValueTypeKind>(jr, async (key) =>
            {
                switch (key)
                {
                    case ValueTypeKind.V:
                        // A JSON null number also becomes 0.
                        label.Value = (await jr.ReadAsDoubleAsync(default(CancellationToken)).ConfigureAwait(false)).GetValueOrDefault();
                        break;
                    case ValueTypeKind.T:
                        label.Text = await jr.ReadAsStringAsync(default(CancellationToken)).ConfigureAwait(false);
                        break;
                }
            }, false).ConfigureAwait(false);

            return label;
        }

        double value;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value { get { return value; } set { this.value = value; } }


        private string text;
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get { return text; } set { this.text = value; } }

        public JsonBag ToJsonBag()
        {
            var obj = new JsonBag();

            obj[ValueTypeKind.V.ToString()] = Value;

            // With Text set to "", the result holds only the number key.
            if (!string.IsNullOrEmpty(Text))
                obj[ValueTypeKind.T.ToString()] = Text;

            return obj;
        }

        public async Task ToJsonWriter(JsonWriter jw, CancellationToken cancellationToken)
        {
            // Only properties are written here; opening and closing the enclosing object is up to
            // the caller.
            await JsonWriteHelpers.WritePropertyNameAsync(jw, ValueTypeKind.V.ToString(), Value, cancellationToken).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(Text))
                await JsonWriteHelpers.WritePropertyNameAsync(jw, ValueTypeKind.T.ToString(), Text, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a string with the value formatted according to current thread culture settings.
        /// </summary>
        /// <returns></returns>
        public string GetFormattedValue()
        {
            // G4 keeps four significant digits: 1234.567 gives "1235", and 123456 gives
            // "1.235E+05".
            string value = string.Format("{0:G4}", Value);
            return value;
        }

        public IDataValue Copy()
        {
            // Assigning a struct copies it, so the boxed result is independent of this instance;
            // only the immutable text string is shared.
            GenericValue val = this;
            return val;
        }
    }
}
