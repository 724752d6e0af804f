/*
 * Event data naming a block of newly added array entries by its first index and count.
 */
using System;

namespace CalnoRen.Data
{
    public class ArrayDataAddedEventArgs : EventArgs
    {
        public readonly int StartIndex;
        public readonly int Count;

        public ArrayDataAddedEventArgs(int iStart, int count)
        {
            StartIndex = iStart;
            Count = count;
        }
    }
}
