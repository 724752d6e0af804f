using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CalnoRen.DataFiles
{
    /// <summary>
    /// A JSON object held as a dictionary of property name to value. Values are primitives,
    /// strings, nested bags or enumerations of these; values parsed from JSON text may also be
    /// JObject/JArray/JValue, and the getters convert them.
    /// </summary>
    public class JsonBag : Dictionary<string, object>
    {
        public JsonBag() : base()
        {
        }

        /// <summary>The value of <paramref name="key"/> as <typeparamref name="T"/>; default(T) when the bag has no such key.</summary>
        public T GetValue<T>(string key) => TryGetValue(key, out object value) ? (T)ConvertValue(value, typeof(T)) : default(T);

        public T[] GetValueArray<T>(string key)
        {
            object value = this[key];
            if (value == null)
                return new T[0];
            if (value is string || !(value is IEnumerable items))
                throw new InvalidCastException("Value of '" + key + "' is not an array.");
            var result = new List<T>();
            foreach (object item in items)
                result.Add((T)ConvertValue(item, typeof(T)));
            return result.ToArray();
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value is JValue jv)
                value = jv.Value;
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            // A JObject is itself enumerable: convert it before the instance test.
            if (value is JObject jo && type.IsAssignableFrom(typeof(JsonBag)))
                return FromJObject(jo);
            if (type.IsInstanceOfType(value))
                return value;
            if (value is JArray ja && (type == typeof(IEnumerable) || type.IsArray))
                return ja.Select(t => t is JObject o ? FromJObject(o) : (t is JValue v ? v.Value : (object)t)).ToArray();
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (target == typeof(DateTime) && value is string s)
                return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        internal static JsonBag FromJObject(JObject obj)
        {
            var bag = new JsonBag();
            foreach (var property in obj.Properties())
                bag[property.Name] = property.Value;
            return bag;
        }
    }
}
