/*
 * Adapts a CALVOLORPort to the Stream API as a forward-only byte stream. Reads and writes go
 * straight to the port, through a temporary array whenever the caller's offset is not zero.
 * Seeking, length and position all throw NotSupportedException, and closing the stream closes the
 * port.
 */
namespace CalnoRen.Windows.Comm
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Exposes an CALVOLORPort as a non-seekable Stream. The stream owns the port: closing the stream
    /// also closes the port.
    /// </summary>
    public class CALVOLORStream : Stream
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CALVOLORPort calvolorPort;

        internal CALVOLORStream(CALVOLORPort p)
        {
            this.calvolorPort = p;
        }

        public override void Close()
        {
            // The base Stream disposal runs first, then the port is closed, so after Close neither
            // the stream nor its port should be used.
            base.Close();
            this.calvolorPort.Close();
        }

        /// <summary>
        /// Nothing is buffered in this class, so there is nothing to push out.
        /// </summary>
        public override void Flush()
        {
        }

        public override int Read(byte[] data, int offset, int count)
        {
            // With offset 0 the port fills data from index 0 directly. Otherwise the bytes land in
            // a temporary array of count bytes, and only the number actually read is copied to
            // data[offset..], so a short read returns less than count.
            if (offset == 0)
            {
                return (int) this.calvolorPort.Read(data, (uint) count);
            }
            byte[] destinationArray = new byte[count];
            int length = (int) this.calvolorPort.Read(destinationArray, (uint) count);
            Array.Copy(destinationArray, 0, data, offset, length);
            return length;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] data, int offset, int count)
        {
            uint num;
            if (offset == 0)
            {
                num = this.calvolorPort.Write(data, count);
            }
            else
            {
                byte[] destinationArray = new byte[count];
                Array.Copy(data, offset, destinationArray, 0, count);
                num = this.calvolorPort.Write(destinationArray, count);
            }
            // A short transmit counts as failure: writing 10 bytes of which the port reports 7
            // sent raises an Exception with the text "transmitted 7/10 byte(s)".
            if (num != count)
            {
                throw new Exception("CALVOLORStream:Write() failed :transmitted " + num.ToString() + "/" + count.ToString() + " byte(s)");
            }
        }

        public override bool CanWrite =>
            true;

        public override bool CanRead =>
            true;

        public override bool CanSeek =>
            false;

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
