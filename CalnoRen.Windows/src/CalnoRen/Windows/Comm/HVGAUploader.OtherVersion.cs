/*
 * Uploads firmware to a cartridge over a CALVOLORPort by sending text commands through
 * StreamDevice. VersionString must be read first: it probes with "t" and marks the uploader
 * connected only when the reply starts with "CalnoRen", and Upload refuses to run until then.
 * Upload sends "z", one checksummed "u" command per block, then "r" and then "l", and each of
 * these steps must be answered with "ready for file...". The other FirmwareUploader operations
 * throw NotSupportedException.
 */
using System;
using System.IO;
using CalnoRen.Comm;

namespace CalnoRen.Windows.Comm
{
    public class HVGAUploader : FirmwareUploader
    {
        public readonly StreamDevice StreamDevice;
        private bool connected;
        private long firmwareLength;
        public HVGAUploader(CALVOLORPort port)
        {
            this.StreamDevice = new StreamDevice(port, 2000);
        }
        public override int MinEstimatedDurationMinutes
        {
            get { return 2; }
        }
        public override string VersionString
        {
            get
            {
                //Send empty line first to clear buffers (this is supposed to fail)
                StreamDevice.SendCmd("");
                //Send 't' to EmStat MF receive response like :   ""CalnoRen EmStat MF V1.7   Nov 24 2020 - 16:32:13""
                String ret = StreamDevice.SendCmd("t");
                // Any reply that does not start with "CalnoRen" means no cartridge answered, and
                // connected stays false.
                if (!ret.StartsWith("CalnoRen"))
                    throw new IOException("Cartridge not detected");
                // connected is set only here, so Upload works only after a successful version
                // read.
                connected = true;
                return ret;
            }
        }
        public override void ClearCodeDataMemory()
        {
            throw new NotSupportedException();
        }
        public override void ClearCodeMemory()
        {
            throw new NotSupportedException();
        }
        public override void Reset()
        {
            throw new NotSupportedException();
        }
        public override void RunFirmware()
        {
            throw new NotSupportedException();
        }
        public override void Upload(Firmware firmware)
        {
            // A new instance always fails here until VersionString has been read.
            if (!connected)
                throw new InvalidOperationException("Not connected to cartridge");

            // -- get into firmware upload mode --
            string resp = StreamDevice.SendCmd("z");
            if (resp != "ready for file...")
                throw new System.IO.IOException("bad response " + resp);

            this.firmwareLength = firmware.Length;

            // Blocks are sent in list order, each with its index as block number. Progress is
            // reported after each block as i of Count, so the last report is Count-1 of Count.
            for (int i = 0; i < firmware.blocks.Count; i++)
            {
                Firmware.Block block = firmware.blocks[i];
                UploadBlock(block.data, i, ref resp);
                ReportProgress(i, firmware.blocks.Count);
            }

            // -- finish firmware upload --
            resp = StreamDevice.SendCmd("r");
            if (resp != "ready for file...")
                throw new System.IO.IOException("bad response " + resp);

            // -- initiate checksum check --
            resp = StreamDevice.SendCmd("l");
            if (resp != "ready for file...")
                throw new System.IO.IOException("bad response " + resp);
        }
        /// <summary>
        /// Tries each block up to 5 times and rethrows only when the fifth attempt fails. resp
        /// receives the device's last reply for the caller.
        /// </summary>
        private void UploadBlock(byte[] buf, int blocknr, ref string resp)
        {
            int c = 5;
            while (c > 0)
            {
                try
                {
                    // The limit of 128 (0x80) keeps the length within a byte, so the (byte) cast
                    // below is exact and fits two hex digits.
                    if (buf.Length > 128)
                        throw new IOException("Buffer size too large for one transfer");
                    ushort cksum = ComputeChecksum(buf, 0, buf.Length);
                    // Example: a 2-byte block 01 02 gives "u02", then the hex text from
                    // StreamDevice.ToHex, then the checksum "0403".
                    string cmd = "u" + ((byte)buf.Length).ToString("X2") + StreamDevice.ToHex(buf, 0, buf.Length) + cksum.ToString("X4");
                    resp = StreamDevice.SendCmd(cmd);
                    if (resp != "ready for file...")
                        throw new IOException("Upload of block failed, device responded with '" + resp + "'");
                    c = 0; // done
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("Firmware block {0}: upload failed, attempt {1} failed: {2}", blocknr, c - 1, ex.Message));
                    if (--c == 0)
                        throw ex;
                }
            }
        }
        /// <summary>
        /// Fletcher-16 checksum: T1 sums the bytes and T2 sums the T1 values, both modulo 255. The
        /// result has T2 in the high byte and T1 in the low byte. For bytes 01 02, T1 goes 1 then 3
        /// and T2 goes 1 then 4, giving 0x0403.
        /// </summary>
        internal ushort ComputeChecksum(byte[] buf, int start, int length)
        {
            ushort T1 = 0;
            ushort T2 = 0;
            for (int i = start; i < start + length; i++)
            {
                T1 = (ushort)((T1 + buf[i]) % 255);
                T2 = (ushort)((T2 + T1) % 255);
            }
            return (ushort)((T2 << 8) | T1);
        }
        public override bool WaitVersion()
        {
            throw new NotSupportedException();
        }
    }
}
