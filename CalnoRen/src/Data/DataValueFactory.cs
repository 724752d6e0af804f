/*
 * Creates a data value by resolving typeStr with Type.GetType, rejecting a resolved type that does
 * not implement IDataValue, and calling the constructor that takes the bag and core version.
 */
using Newtonsoft.Json;
using CalnoRen.DataFiles;
using System;

namespace CalnoRen.Data
{
    public static class DataValueFactory
    {
        public static IDataValue FromJsonBag(JsonBag bag, Version coreVersion, string typeStr)
        {
            Type t = Type.GetType(typeStr);

            if (t != null && !typeof(IDataValue).IsAssignableFrom(t))
                throw new InvalidCastException($"Type '{typeStr}' does not implement {nameof(IDataValue)}.");

            var instance = (IDataValue)Activator.CreateInstance(t, bag, coreVersion);

            return instance;
        }
    }
}
