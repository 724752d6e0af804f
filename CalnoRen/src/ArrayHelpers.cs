using System.Collections.Generic;
using System.Linq;

namespace CalnoRen
{
    /// <summary>
    /// Small array tests the code uses.
    /// </summary>
    public static class ArrayHelpers
    {
        /// <summary>True when both are null, or both hold the same elements in the same order.</summary>
        public static bool ArraysEqual<T>(T[] a, T[] b)
        {
            if (a == null || b == null)
                return a == b;
            return a.SequenceEqual(b);
        }

        /// <summary>True when the sequence is not null and holds at least one element.</summary>
        public static bool HasElements<T>(IEnumerable<T> items) => items != null && items.Any();
    }
}
