/*
 * Loads firmware through a byte-level bootloader protocol over a raw Stream. Each command is a
 * one-letter payload, most followed by a 24-bit big-endian address, and SendFrame wraps it in a
 * checksummed frame. After most commands, ReceiptResult blocks until the device acknowledges.
 * Upload writes the blocks in order with progress reports, then starts the code. Reset and
 * WaitVersion read the version banner that VersionString slices.
 */
using System;
using System.Text;
using CalnoRen.Comm;
using System.IO;

namespace CalnoRen.Windows.Comm
{
    public partial class ADUCUploader : FirmwareUploader
    {
        public readonly Stream Stream;
        string szVersion;

        public ADUCUploader(Stream s)
        {
            this.Stream = s;
        }

        public override string VersionString
        {
            get
            {
                // Needs a prior successful Reset or WaitVersion, because szVersion is only set
                // there. The string begins with "ADP" because ReceiveVersion aligns on that
                // prefix.
                return szVersion.Substring(0, 14);
            }
        }

        public override int MinEstimatedDurationMinutes
        {
            get { return 2; }
        }

        public override void Upload(Firmware f)
        {
            int i = 0;
            foreach (Firmware.Block b in f.blocks)
            {
                WriteCodeBlock(b.address, b.data);

                // Progress is reported after the block is acknowledged, so i counts finished
                // blocks.
                this.ReportProgress(i, f.blocks.Count);

                i++;
            }

            RunFirmware();
        }

        void WriteCodeBlock(long c, byte[] d)
        {
            // Payload layout is 'W', then the address high, middle and low bytes, then the code.
            // SendFrame stores the payload length in one byte, so d may hold at most 251 bytes.
            // For example, address 0x012345 gives bytes 0x01, 0x23, 0x45, and any bits above 24
            // are dropped.
            byte[] data = new byte[d.Length + 4];
            data[0] = Convert.ToByte('W');
            data[1] = Convert.ToByte((c >> 16) % 256);
            data[2] = Convert.ToByte((c >> 8) % 256);
            data[3] = Convert.ToByte((c) % 256);

            for (int i = 0; i < d.Length; i++)
            {
                data[i + 4] = d[i];
            }

            SendFrame(data);

            ReceiptResult();
        }



        public void WriteData(long address, byte[] data)
        {
            byte[] data2 = new byte[data.Length + 4];
            // Same layout and acknowledgement wait as WriteCodeBlock, but with command letter 'E'.
            data2[0] = Convert.ToByte('E');
            data2[1] = Convert.ToByte((address >> 16) % 256);
            data2[2] = Convert.ToByte((address >> 8) % 256);
            data2[3] = Convert.ToByte((address) % 256);

            for (int i = 0; i < data.Length; i++)
            {
                data2[i + 4] = data[i];
            }

            SendFrame(data2);

            ReceiptResult();
        }

        public void SendReset()
        {
            byte[] data2 = new byte[4];
            data2[0] = Convert.ToByte('!');
            data2[1] = Convert.ToByte('Z');
            data2[2] = 0;
            data2[3] = Convert.ToByte(166);

            // These bytes are written raw rather than through SendFrame, and no receipt is
            // awaited. Reset then reads the version banner instead.
            Stream.Write(data2, 0, data2.Length);
        }

        public override void Reset()
        {
            SendReset();

            ReceiveVersion();
        }

        public override bool WaitVersion()
        {
            try
            {
                ReceiveVersion();
            } catch {
                return false;
            }

            return true;
        }

        void ReceiveVersion()
        {
            // Fills 25 bytes that begin with "ADP". A read returning 0 ends the wait with
            // EndOfStreamException, which WaitVersion turns into false.
            Byte[] buffer = new byte[5 + 20];

            int n = 0;
            while (n < buffer.Length)
            {
                int r = Stream.Read(buffer, n, buffer.Length - n);
                if (r == 0) throw new EndOfStreamException();
                n += r;

                // While the first three bytes are not "ADP", shifts the buffer left by one byte,
                // dropping the oldest byte, and the outer loop reads again until 25 aligned bytes
                // are held.
                while (n >= 3 && !Encoding.ASCII.GetString(buffer, 0, 3).Equals("ADP")) //Not correctly aligned
                {
                    for (int i = 0; i < n - 1; i++) buffer[i] = buffer[i + 1];

                    n--;
                }
            }

            szVersion = Encoding.ASCII.GetString(buffer, 0, buffer.Length);
        }

        void ReceiptResult()
        {
            int input;
            while (true)
            {
                input = 0;
                try
                {
                    // ReadByte returns -1 at the end of the stream, which is handled like a port
                    // read error.
                    input = Stream.ReadByte();
                }
                catch (CALVOLORPort.CALVOLORException)
                {
                    input = -1;
                }

                switch (input)
                {
                    // -1 (nothing read, or an CALVOLOR read error) and 255 are ignored, and reading
                    // repeats. Only ACK, NAK or any other byte ends the wait.
                    case -1: continue;
                    case 6: return; //ACK
                    case 7: throw new DeviceErrorException(); //NAK
                    case 255: continue;
                    default: throw new System.Exception("Unknown error: " + input.ToString());
                }
            }
        }

        public override void ClearCodeMemory()
        {
            byte[] data2 = new byte[1];
            data2[0] = Convert.ToByte('C');

            SendFrame(data2);

            ReceiptResult();
        }

        public override void ClearCodeDataMemory()
        {
            byte[] data2 = new byte[1];
            data2[0] = Convert.ToByte('A');

            SendFrame(data2);

            ReceiptResult();
        }

        public override void RunFirmware()
        {
            // The default start address is 0xFF00, sent as bytes 0x00, 0xFF, 0x00.
            RunFirmware(0xFF00);
        }

        public void RunFirmware(long address)
        {
            byte[] data2 = new byte[4];
            data2[0] = Convert.ToByte('U');
            data2[1] = Convert.ToByte((address >> 16) % 256);
            data2[2] = Convert.ToByte((address >> 8) % 256);
            data2[3] = Convert.ToByte((address) % 256);

            // No receipt is awaited after 'U'.
            SendFrame(data2);
        }

        void SendFrame(byte[] d)
        {
            // The frame is 7, 0x0E, the payload length, the payload, then a checksum that makes
            // the length, payload and checksum bytes sum to 0 modulo 256. For payload 'C' (0x43),
            // 1 + 67 = 68, so the checksum is 188 and 1 + 67 + 188 = 256. A payload over 255 bytes
            // makes Convert.ToByte throw OverflowException.
            byte[] data = new byte[4 + d.Length];
            data[0] = 7;
            data[1] = 0xE;
            data[2] = Convert.ToByte(d.Length);

            for (int i = 0; i < d.Length; i++) data[3 + i] = d[i];

            long checksum = 0;
            for (int i = 2; i < data.Length - 1; i++) checksum += data[i];

            checksum = checksum % 256;
            checksum = (256 - checksum) % 256;

            data[d.Length + 3] = Convert.ToByte(checksum);

            Stream.Write(data, 0, data.Length);
        }

    }
}
