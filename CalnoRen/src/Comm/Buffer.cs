/*
 * An abstract text buffer over a StringBuilder that subclasses refill through FillBuffer or
 * FillBufferAsync. Pop, PopAsync, Peek and PeekAsync try one fill when too few chars are buffered,
 * then read from the front or from startIndex. IndexOf searches only the chars already buffered
 * and never triggers a fill.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
  public abstract class Buffer
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal StringBuilder TextBuilder = new StringBuilder();

    protected Buffer()
    {
    }

    /// <summary>
    /// Subclasses append newly read text to TextBuilder here; Pop and Peek recheck the length after
    /// a single call.
    /// </summary>
    public abstract void FillBuffer();

    public abstract Task FillBufferAsync();

    public int CharsInBuffer => TextBuilder.Length;

    public override string ToString()
    {
      return TextBuilder.ToString();
    }

    /// <summary>
    /// If fewer than n chars are buffered from startIndex, one fill is tried; if still short, an empty string is
    /// returned and nothing is removed.
    /// </summary>
    public string Pop(int n, int startIndex = 0)
    {
      if (TextBuilder.Length < startIndex + n)
      {
        FillBuffer();
        if (TextBuilder.Length < startIndex + n)
          return string.Empty;
      }
      // Example: buffer "abcdef", Pop(2, 1) returns "bc" and leaves "adef".
      string text = TextBuilder.ToString(startIndex, n);
      TextBuilder.Remove(startIndex, n);
      return text;
    }

    public async Task<string> PopAsync(int n, int startIndex = 0)
    {
      if (TextBuilder.Length < startIndex + n)
      {
        await FillBufferAsync();
        if (TextBuilder.Length < startIndex + n)
          return string.Empty;
      }
      string text = TextBuilder.ToString(startIndex, n);
      TextBuilder.Remove(startIndex, n);
      return text;
    }

    public int Peek()
    {
      if (TextBuilder.Length < 1)
        FillBuffer();
      // Returns the first char as its code without removing it, or -1 if the buffer is still empty
      // after one fill.
      return TextBuilder.Length > 0 ? TextBuilder[0] : -1;
    }

    public async Task<int> PeekAsync()
    {
      if (TextBuilder.Length < 1)
        await FillBufferAsync();
      return TextBuilder.Length > 0 ? TextBuilder[0] : -1;
    }

    public int IndexOf(char c, int startIndex = 0)
    {
      for (int i = startIndex; i < TextBuilder.Length; i++)
      {
        if (TextBuilder[i] == c)
          return i;
      }
      return -1;
    }

    public int IndexOf(string s, int startIndex = 0)
    {
      string text = TextBuilder.ToString();
      // startIndex is clamped to 0 through the text length, so out-of-range values search from the
      // start or return -1.
      return text.IndexOf(s, Math.Min(Math.Max(startIndex, 0), text.Length));
    }

    public void Clear()
    {
      TextBuilder.Clear();
    }
  }
}
