using System;
using System.Globalization;
using System.Linq;
using HDF5CSharp;
using HDF5CSharp.DataTypes;

namespace Nexus.Core
{
    /// <summary>
    /// Attribute helpers for the project file.
    /// </summary>
    public static class MyHdf5Utils
    {
        /// <summary>
        /// The attribute's value as T, converted when stored in another form; default(T) when the
        /// element has no such attribute.
        /// </summary>
        public static T GetAtributeValue<T>(Hdf5Element element, string name)
        {
            var value = element.Attributes.FirstOrDefault(x => x.Name == name)?.Value;
            if (value == null)
                return default;
            if (value is T typed)
                return typed;
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public static void WriteAttribute(long groupId, string name, string value)
        {
            Hdf5.WriteAttribute(groupId, name, value);
        }

        /// <summary>
        /// A text written as an attribute: null is stored as an empty string.
        /// </summary>
        public static string Normalize(string value)
        {
            return value ?? string.Empty;
        }
    }
}
