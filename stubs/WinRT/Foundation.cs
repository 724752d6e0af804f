// Stands in for Windows.Foundation, Windows.Storage.Streams, Windows.Security.Cryptography and
// Windows.UI.Xaml.Media.Imaging (Windows Runtime, not available here): the members CalnoRen.Windows.Devices calls.
using System;
using System.Text;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal readonly byte[] Data;
        internal ByteBuffer(byte[] data) { Data = data; }
        public uint Length => (uint)Data.Length;
    }
}

namespace Windows.Security.Cryptography
{
    using Windows.Storage.Streams;

    public enum BinaryStringEncoding { Utf8, Utf16LE, Utf16BE }

    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = (byte[])((ByteBuffer)buffer).Data.Clone();
        }

        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            Encoding e = encoding == BinaryStringEncoding.Utf8 ? Encoding.UTF8 : encoding == BinaryStringEncoding.Utf16LE ? Encoding.Unicode : Encoding.BigEndianUnicode;
            return new ByteBuffer(e.GetBytes(value));
        }
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    /// <summary>
    /// This BitmapImage is an empty class, while the Windows Runtime BitmapImage has the members
    /// that set and decode an image source.
    /// </summary>
    public class BitmapImage
    {
    }
}
