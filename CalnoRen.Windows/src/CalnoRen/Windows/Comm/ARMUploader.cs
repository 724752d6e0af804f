/*
 * Loads firmware into an ARM device through a text command protocol over a Stream, with each
 * command ending in "#\n". Upload sends a run command and writes each block one 32-bit word at a
 * time. Every word is read back with a dump command and retried on mismatch, and progress is
 * reported per block. It finally jumps to the firmware's entry address. The firmware given to
 * Upload is kept for the parameterless RunFirmware, so Upload has to run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalnoRen.Comm;
using System.IO;

namespace CalnoRen.Windows.Comm
{
    public partial class ARMUploader : FirmwareUploader
    {
        public readonly Stream Stream;
        readonly StreamReader reader;
        readonly StreamWriter writer;
        Firmware fw;
        string szVersion;

        public ARMUploader(Stream s)
        {
            this.Stream = s;
            this.reader = new StreamReader(s, Encoding.UTF8);
            // UTF8Encoding(false) writes no byte-order mark, so nothing precedes the first
            // command, and AutoFlush sends each command as soon as it is written.
            this.writer = new StreamWriter(s, new UTF8Encoding(false));
            this.writer.AutoFlush = true;
        }

        public override string VersionString
        {
            get { return szVersion.Substring(0, 14); }
        }

        public override int MinEstimatedDurationMinutes
        {
            get { return 10; }
        }

        public override void Upload(Firmware f)
        {
            fw = f;

            int i = 0;
            int c, j; 

            Stream.Flush();
            writer.Write("RUN=STD#\n");
            GetARMReply();

            System.Threading.Thread.Sleep(100);

            foreach (Firmware.Block b in f.blocks)
            {
                // Blocks are walked in 4-byte words, so block lengths need to be multiples of 4;
                // otherwise GetUInt32 reads past the end of the array.
                for (c = 0; c < b.data.Length; c += 4)
                {
                    j = 0;
                    do
                    {
                        j++;

                        // Each attempt writes the word, pauses 6 ms, then reads it back. A word
                        // that does not verify is tried up to ten times before Upload throws.
                        bool writeSucceed = ARMWriteData(b.address + c, GetUInt32(ref b.data, c));

                        System.Threading.Thread.Sleep(6);

                        if (writeSucceed && ARMVerifyDataWrite(b.address + c, GetUInt32(ref b.data, c)))
                            break;

                    } while (j < 10);

                    if (j == 10)
                    {
                        throw new System.Exception("Failed to upload firmware.");
                    }
                }

                this.ReportProgress(i, f.blocks.Count);

                i++;
            }


            RunFirmware();
            System.Threading.Thread.Sleep(100);
        }

        public void RunFirmware(long address)
        {
            List<byte> data = new List<byte>();

            // The address goes out as eight uppercase hex digits, so 0x1000 sends "G00001000#\n".
            // No reply is read.
            string s = address.ToString("X8");

            data.Add(Convert.ToByte('G'));

            foreach (char c in s) data.Add(Convert.ToByte(c));

            data.Add(Convert.ToByte('#'));
            data.Add(Convert.ToByte('\n'));

            Stream.Write(data.ToArray(), 0, data.Count);
        }

        public override void RunFirmware()
        {
            // fw is only assigned in Upload, so this needs Upload to have run first.
            RunFirmware(fw.JumpAddress());
        }

        public override void ClearCodeDataMemory()
        {
            throw new NotImplementedException();
        }

        public override void ClearCodeMemory()
        {
            throw new NotImplementedException();
        }

        public override void Reset()
        {
            // Pulses DTR high for 100 ms, then low, then waits 100 ms. Only CALVOLORStream supports
            // this; other streams throw.
            if (Stream is CALVOLORStream)
            {
                ((CALVOLORStream)Stream).Port.DTR = true;
                System.Threading.Thread.Sleep(100);
                ((CALVOLORStream)Stream).Port.DTR = false;

                System.Threading.Thread.Sleep(100);
            }
            else throw new NotImplementedException();
        }

        public override bool WaitVersion()
        {
            throw new NotImplementedException();
        }

        private long GetUInt32(ref byte[] d, int i)
        {
            // Assembles the word little-endian, so bytes 0x78, 0x56, 0x34, 0x12 starting at i give
            // 0x12345678.
            ulong word = (((ulong)d[i + 3]) << 24) | (((ulong)d[i + 2]) << 16) | (((ulong)d[i + 1]) << 8) | (((ulong)d[i]));

            return (long)word;
        }

        #region ARM communications

        private bool ARMWriteData(long address, long data)
        {
            // Address 0x1000 with word 0x12345678 sends "WRITE 00001000=0x12345678#\n". The method
            // returns true unconditionally, so the read-back decides whether a write counts.
            writer.Write("WRITE {0:X8}=0x{1:X8}#\n", address, data);
            return true;
        }


        private bool GetARMReply()
        {
            char[] responseChars = new char[10];
            DateTime start = DateTime.Now;

            bool timeout = false;
            // ReadBlock waits for up to 10 characters, and the loop repeats only while nothing
            // arrives, giving up after about one second.
            while (reader.ReadBlock(responseChars, 0, responseChars.Length) == 0 && !timeout)
            {
                timeout = DateTime.Now.Subtract(start).TotalMilliseconds > 1000;
            }

            string response = new string(responseChars);
            // A timeout or a '?' anywhere in the reply yields false.
            return !timeout && !response.Contains('?');
        }

        private bool ARMVerifyDataWrite(long address, long data)
        {
            string written;
            bool succeed = false;

            writer.Flush();

            writer.Write(string.Format("DUMP={0:X8},1#\n", address));

            DateTime start = DateTime.Now;
            written = string.Empty;
            bool timeout;

            do
            {
                // Keeps appending reply text until at least 13 characters have arrived or about
                // one second has passed.
                written += reader.ReadToEnd();
                timeout = DateTime.Now.Subtract(start).TotalMilliseconds > 1000;
            } while (written.Length < 13 && !timeout);

            if (written.Contains('?')) return false;

            if (timeout) return false;

            // The value read back is the eight hex digits after the first 'x', which must not be
            // the first character. A reply such as "00001000: 0x12345678" parses to 0x12345678,
            // which is then compared with the written word.
            if (written.IndexOf('x') > 0)
            {

                written = written.Remove(0, written.IndexOf('x') + 1);

                long nw = 0;

                if (written.Length >= 8)
                {
                    string b = written.Substring(0, 8);

                    try
                    {
                        nw = long.Parse(b, System.Globalization.NumberStyles.HexNumber);
                    }
                    catch (Exception) {; }
                }

                if (nw == data) succeed = true;
            }

            return succeed;
        }

        #endregion
    }

}
