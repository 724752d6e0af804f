/*
 * Runs a text command channel over a CALVOLORPort: SendCmd writes a command line and reads the
 * one-line reply byte by byte. WaitForString gives up after a fixed 2000 ms.
 */
using CalnoRen.Windows.Comm;
using System;
using System.Linq;
using System.Text;

namespace CalnoRen.Windows.Comm
{
  public class StreamDevice : IDisposable
  {
    private CALVOLORPort port;
    private int readTimeoutMs;

    /// <summary>
    /// timeout only sets the port's own timeouts; WaitForString's deadline stays at 2000 ms.
    /// </summary>
    internal StreamDevice(CALVOLORPort calvolorPort, uint timeout = 2000)
    {
      this.port = calvolorPort;
      this.port.SetTimeouts(timeout, timeout);
      this.readTimeoutMs = 2000;
    }

    public static string ToHex(byte[] data, int startIndex, int length)
    {
      StringBuilder stringBuilder = new StringBuilder(length * 2);
      for (int index = startIndex; index < startIndex + length; ++index)
        stringBuilder.Append(data[index].ToString("X2"));
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Waits for the echoed first character and drops it with everything before it. It then returns
    /// the rest of the line including "\r\n", or null on timeout; e.g. "t" answered by "t 25\r\n"
    /// returns " 25\r\n".
    /// </summary>
    public string SendCmd(string cmd)
    {
      char ch = char.MinValue;
      this.WriteString(cmd + "\r\n");
      if (cmd.Length > 0)
      {
        ch = cmd[0];
        this.WaitForString(ch.ToString());
      }
      return this.WaitForString("\r\n");
    }

    private void WriteString(string str)
    {
      // Each char is cut to its low byte.
      byte[] bytes = str.Select<char, byte>(x => (byte) x).ToArray<byte>();
      this.port.Write(bytes, bytes.Length);
    }

    public string WaitForString(string waitStr)
    {
      DateTime time1 = DateTime.Now + TimeSpan.FromMilliseconds((double) this.readTimeoutMs);
      string str = string.Empty;
      do
      {
        byte[] buffer = new byte[1];
        if (buffer.Length != 0 && this.port.Read(buffer, 1U) > 0U)
        {
          str += ((char) buffer[0]).ToString();
          if (str.EndsWith(waitStr))
            return str;
        }
      }
      while (DateTime.Now < time1);
      return (string) null;
    }

    public void Dispose()
    {
      this.port = (CALVOLORPort) null;
    }
  }
}
