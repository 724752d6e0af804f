/*
 * Presents a range of a shared char array, given by an offset and a length, as a string-like value
 * without copying the characters. Search, copy, substring and split all work on positions relative
 * to the offset. Slices and split parts reference the same array, so changes to it show through
 * every segment built on it.
 */
using System.Collections;
using System.Collections.Generic;

internal sealed class CharSegment : IEnumerable
{
    private readonly char[] chars;
    private int offset;
    private int length;

    public CharSegment(char[] chars, int offset)
    {
        this.chars = chars;
        this.offset = offset;
        // With no length given, the segment runs from offset to the end of the array.
        length = chars.Length - this.offset;
    }

    public CharSegment(char[] chars, int offset, int length)
    {
        this.chars = chars;
        this.offset = offset;
        this.length = length;
    }

    public int GetLength()
    {
        return length;
    }

    /// <summary>
    /// The index is relative to the offset and is checked only against the underlying array, not
    /// against length.
    /// </summary>
    public char this[int index] => chars[index + offset];

    public int IndexOf(char value)
    {
        int end = offset + length;
        for (int i = offset; i < end; i++)
        {
            if (chars[i] == value)
                return i - offset;
        }
        return -1;
    }

    public bool Contains(char value)
    {
        int end = offset + length;
        for (int i = offset; i < end; i++)
        {
            if (chars[i] == value)
                return true;
        }
        return false;
    }

    public void CopyTo(char[] destination, int destinationIndex)
    {
        for (int i = 0; i < length; i++)
        {
            destination[i + destinationIndex] = chars[i + offset];
        }
    }

    public CharSegment Slice(int start)
    {
        // Like the two-argument constructor, this slice runs from offset+start to the end of the
        // underlying array.
        return new CharSegment(chars, offset + start);
    }

    public CharSegment Slice(int start, int count)
    {
        return new CharSegment(chars, offset + start, count);
    }

    public string Substring(int start)
    {
        return new string(chars, offset + start, length - start);
    }

    public string Substring(int start, int count)
    {
        return new string(chars, offset + start, count);
    }

    public override string ToString()
    {
        return new string(chars, offset, length);
    }

    public CharSegment[] Split(char separator)
    {
        var parts = new List<CharSegment>();
        int end = offset + length;
        int partStart = offset;
        for (int i = offset; i < end; i++)
        {
            if (chars[i] == separator)
            {
                parts.Add(new CharSegment(chars, partStart, i - partStart));
                partStart = i + 1;
            }
        }
        // The part after the last separator is always added, so "a,,b," split on ',' gives "a",
        // "", "b" and "", and a segment with no separator yields one part.
        parts.Add(new CharSegment(chars, partStart, end - partStart));
        return parts.ToArray();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        int end = offset + length;
        for (int i = offset; i < end; i++)
        {
            yield return chars[i];
        }
    }
}
