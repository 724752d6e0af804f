using System;
using System.Collections.Generic;
using System.Linq;

namespace CalnoRen
{
    /// <summary>
    /// Flag helpers for an enum type: the names of the single-bit members set in a value, and their count.
    /// </summary>
    public static class Enum<T> where T : struct, Enum
    {
        public static IEnumerable<string> GetFlagNames(T value)
        {
            long bits = Convert.ToInt64(value);
            return Enum.GetValues(typeof(T)).Cast<T>()
                .Select(v => Convert.ToInt64(v))
                .Where(v => v != 0 && (v & (v - 1)) == 0 && (bits & v) == v)
                .Distinct()
                .Select(v => Enum.GetName(typeof(T), Enum.ToObject(typeof(T), v)));
        }

        public static int GetFlagCount(T value) => GetFlagNames(value).Count();
    }
}
