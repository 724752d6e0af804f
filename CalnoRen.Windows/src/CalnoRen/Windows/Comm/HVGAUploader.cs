/*
 * Sends a firmware image to a modem module as AT commands over a StreamDevice that wraps either a
 * CALVOLORPort or a SerialPort. Reading VersionString checks the module's identity and is the only
 * thing that unlocks Upload. Upload opens with AT+WUFW, sends each block as a hex AT+WBIN line
 * carrying a checksum, then ends with AT+WDONE and AT+WCHK, each expecting +WUFWOK. Progress is
 * split between the upload and a timed encryption wait, weighted by UploadRate and EncryptRate.
 */
namespace CalnoRen.Windows.Comm
{
    using CalnoRen.Comm;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Sends firmware to the modem module as AT commands over an CALVOLOR or serial StreamDevice.
    /// </summary>
    public partial class HVGAUploader : FirmwareUploader
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _canUploadFirmware;
        public readonly StreamDevice StreamDevice;
        /// <summary>
        /// Both rates act as per-byte costs: SetTotalBytes multiplies their sum by the image size
        /// to get _totalTime, and EncryptRate times the byte count is also the encryption wait in
        /// milliseconds. An EncryptRate of 0 turns off both the weighting and the wait.
        /// </summary>
        public float UploadRate = 0.05972f;
        public float EncryptRate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _totalBytes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _totalTime;

        /// <summary>
        /// A CALVOLOR link gets a 0x7d0 = 2000 ms response deadline; the serial constructor below
        /// uses 0x1388 = 5000 ms.
        /// </summary>
        public HVGAUploader(CALVOLORPort port)
        {
            this.StreamDevice = new CALVOLORStreamDevice(port, 0x7d0);
        }

        public HVGAUploader(SerialPort port)
        {
            this.StreamDevice = new SerialStreamDevice(port, 0x1388);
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
            throw new NotImplementedException();
        }

        public override void RunFirmware()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Renders length bytes from startIndex as uppercase hex, two digits each; for example
        /// {0x0A, 0xFF} becomes "0AFF".
        /// </summary>
        public string ToHex(byte[] data, int startIndex, int length)
        {
            StringBuilder builder = new StringBuilder(length * 2);
            int index = startIndex;
            while (true)
            {
                if (index >= (startIndex + length))
                {
                    return builder.ToString();
                }
                builder.Append(data[index].ToString("X2"));
                index++;
            }
        }

        public override void Upload(Firmware firmware)
        {
            Action<int, int> action;
            // Set only by a successful VersionString read on this instance, so that getter must be
            // called first.
            if (!this._canUploadFirmware)
            {
                throw new InvalidOperationException("Firmware version has not been verified.");
            }
            string str = this.StreamDevice.SendCmd("AT+WUFW", string.Empty);
            if (str != "+WUFWOK")
            {
                throw new IOException("AT+WUFW failed: " + str);
            }
            this.SetTotalBytes(firmware.Length);
            // With EncryptRate 0 the base class reports block progress as it is; otherwise the
            // override below squeezes it into the upload share of 0–1000.
            if (this.EncryptRate == 0f)
            {
                action = new Action<int, int>(base.ReportProgress);
            }
            else
            {
                action = new Action<int, int>(this.ReportProgress);
            }
            int index = 0;
            while (index < firmware.blocks.Count)
            {
                Firmware.Block block = firmware.blocks[index];
                this.UploadBlock(block.data, index, ref str);
                action(index, firmware.blocks.Count);
                index++;
            }
            str = this.StreamDevice.SendCmd("AT+WDONE", string.Empty);
            if (str != "+WUFWOK")
            {
                throw new IOException("AT+WDONE failed: " + str);
            }
            str = this.StreamDevice.SendCmd("AT+WCHK", string.Empty);
            if (str != "+WUFWOK")
            {
                throw new IOException("AT+WCHK failed: " + str);
            }
            base.OnMessage("Waiting for encryption...");
            // Progress here comes from elapsed time. Example: UploadRate 0.05972, EncryptRate 0.2
            // and 10000 bytes give _totalTime 2597.2, a 2000 ms wait and a start near 229.9; with
            // 1000 ms left the report is ceil(229.9 + 1000 / 2597.2 * 1000) = 615.
            if (this.EncryptRate > 0f)
            {
                DateTime time = DateTime.Now.AddSeconds((this.EncryptRate * this.GetTotalBytes()) / 1000f);
                float uploadPermille = ((this.UploadRate * this.GetTotalBytes()) / this._totalTime) * 1000f;
                while (time > DateTime.Now)
                {
                    Thread.Sleep(50);
                    double totalMilliseconds = time.Subtract(DateTime.Now).TotalMilliseconds;
                    double encryptFraction = ((this.GetTotalBytes() * this.EncryptRate) - Math.Max(totalMilliseconds, 0.0)) / this._totalTime;
                    double val = Math.Ceiling(uploadPermille + (encryptFraction * 1000.0));
                    base.ReportProgress((int) Math.Min(val, 1000.0), 0x3e8);
                }
            }
        }

        private void UploadBlock(byte[] buffer, int blockIndex, ref string res)
        {
            // Any exception, including a non-OK reply or the size check below, is logged and
            // retried; the fifth failure is rethrown and ends Upload.
            int attemptsLeft = 5;
            while (attemptsLeft > 0)
            {
                try
                {
                    // The size check sits inside the try, so an oversized block also uses up all
                    // five attempts before failing.
                    if (buffer.Length > 0x80)
                    {
                        throw new IOException("Block overflow (max. 128 byte)");
                    }
                    ushort checksum = this.ComputeChecksum(buffer, 0, buffer.Length);
                    // Example: data {0x01, 0x02} gives length "02", payload "0102" and checksum
                    // 0x0403, so the command is AT+WBIN0201020403.
                    string cmd = "AT+WBIN" + ((byte) buffer.Length).ToString("X2") + this.ToHex(buffer, 0, buffer.Length) + checksum.ToString("X4");
                    res = this.StreamDevice.SendCmd(cmd, string.Empty);
                    if (res != "+WUFWOK")
                    {
                        throw new IOException("AT+WBIN failed: " + res);
                    }
                    attemptsLeft = 0;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(string.Format("Block {0}: attempt {1}: {2}", blockIndex, attemptsLeft - 1, exception.Message));
                    attemptsLeft--;
                    if (attemptsLeft == 0)
                    {
                        throw exception;
                    }
                }
            }
        }

        /// <summary>
        /// Fletcher-16 style, modulo 255: sum adds each byte, sumOfSums adds each running sum, and
        /// the result puts sumOfSums in the high byte and sum in the low byte. For {0x01, 0x02},
        /// sum goes 1 then 3 and sumOfSums 1 then 4, giving 0x0403.
        /// </summary>
        internal ushort ComputeChecksum(byte[] data, int offset, int length)
        {
            ushort sum = 0;
            ushort sumOfSums = 0;
            for (int i = offset; i < (offset + length); i++)
            {
                sum = (ushort) ((sum + data[i]) % 0xff);
                sumOfSums = (ushort) ((sumOfSums + sum) % 0xff);
            }
            return (ushort) ((sumOfSums << 8) | sum);
        }

        private long GetTotalBytes() =>
            this._totalBytes;

        public override bool WaitVersion()
        {
            throw new NotImplementedException();
        }

        public override int MinEstimatedDurationMinutes =>
            2;

        public override string VersionString
        {
            get
            {
                // An empty command sends only a carriage return and waits for one; ClearBuffer
                // then drains anything else, so the version query starts on a quiet line.
                this.StreamDevice.SendCmd(string.Empty, string.Empty);
                this.StreamDevice.ClearBuffer();
                char ch = 't';
                // Sends "t", waits for its echo, then gathers text up to the expected manufacturer
                // marker; that text must begin with one of the two prefixes checked below.
                string str = this.StreamDevice.SendCmd(ch.ToString(), "+MFR:Quectel");
                if (!(str.StartsWith("+QGMR") || str.StartsWith("+QRFTX")))
                {
                    throw new IOException("Invalid Quectel version");
                }
                this._canUploadFirmware = true;
                return str;
            }
        }

        private void SetTotalBytes(long bytes)
        {
            this._totalBytes = bytes;
            this._totalTime = (this.UploadRate + this.EncryptRate) * this._totalBytes;
        }

        /// <summary>
        /// Yields ceil(UploadRate / (UploadRate + EncryptRate) * cur / total * 1000). With the
        /// rates above, block 50 of 100 reports ceil(0.5 * 229.9) = 115.
        /// </summary>
        protected override void ReportProgress(int cur, int total)
        {
            float num = this.UploadRate * (((float) cur) / ((float) total));
            float num3 = (num * this._totalBytes) / this._totalTime;
            base.ReportProgress((int) Math.Ceiling(num3 * 1000f), 0x3e8);
        }
    }
}
