/*
 * Loads a small applet into a target over a byte Stream with SAM-BA style text commands, then
 * drives that applet to program firmware. SW sends the ASCII commands while Stream carries raw
 * data and replies, so both must reach the same link in order. UploadApplet writes the applet in
 * verified 128-byte chunks, derives the applet mailbox (ComArea) and RAM staging area (BufferAddr)
 * from its addresses, and starts it with INIT. Upload must come after it, staging firmware in
 * batches of up to BufferSize bytes, sending WRITE for each batch, then GPNVM.
 */
namespace CalnoRen.Windows.Comm
{
    using CalnoRen.Comm;
    using System;
    using System.Diagnostics;
    using System.IO;

    public partial class SAMBAUploader : FirmwareUploader
    {
        public const string SAM_BA_APPLETS_VERSION = "2.14";
        public readonly Stream Stream;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly StreamReader SR;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly StreamWriter SW;
        /// <summary>
        /// Chooses, in SAMBA_Write and SAMBA_Verify, between the CRC-checked path (mCrcCmd prefix,
        /// CRC trailer, X read) and the plain S/R path.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool SupportsCrcCommand;
        /// <summary>
        /// Largest batch staged in RAM per WRITE command; it must be positive before Upload, or
        /// SendFirmwareBlock never advances the index and Upload's loop does not end.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int BufferSize;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long AppletBaseAddr;
        /// <summary>
        /// Mailbox address: the command code is written here and its arguments at +8, +12 and
        /// +0x10. UploadApplet sets it, so Reset and Upload depend on that having run.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long ComArea;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long BufferAddr;
        /// <summary>
        /// Address of the first firmware block; WRITE gets each batch's offset from it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long FirmwareBaseAddr;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Firmware mInputFirmware;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] mVersionCmd;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] mCrcCmd;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string versionString;

        public override void ClearCodeDataMemory()
        {
            throw new NotImplementedException();
        }

        public override void ClearCodeMemory()
        {
            throw new NotImplementedException();
        }

        private void PreamblePrepare()
        {
            try
            {
                // Any failure, including a timeout waiting for the '>' prompt, is ignored so the
                // caller carries on either way.
                this.SW.Write("N#");
                this.WaitFor('>', 0x3e8);
            }
            catch (Exception)
            {
            }
        }

        public void RunApplet()
        {
            // G jumps to AppletBaseAddr, written in hex; a missing prompt afterwards is ignored.
            this.SW.Write("G{0:X}#", new object[] { this.AppletBaseAddr });
            try
            {
                this.WaitFor('>', 0x3e8);
            }
            catch
            {
            }
        }

        public override void RunFirmware()
        {
        }

        public override void Reset()
        {
            // Command codes use {1} without :X, so they go out in decimal. RESET is 21, because
            // the enum jumps to 0x10 at LIST_BAD_BLOCKS.
            this.SW.Write("S{0:X},{1}#", this.ComArea, (uint) AppletCommand.APPLET_CMD_RESET);
            this.WaitFor('>', 0x3e8);
            this.RunApplet();
        }

        public void UploadApplet(Firmware appf)
        {
            int tries;
            long chunkAddress;
            if (appf.blocks.Count < 1)
            {
                throw new InvalidDataException("Invalid firmware");
            }
            this.PreamblePrepare();
            // Example: a first block at 0x20000000 puts the mailbox at 0x20000040; a last block at
            // 0x20001F80 holding 0x80 bytes ends at 0x20002000, so staging starts at 0x20003000.
            this.AppletBaseAddr = appf.blocks[0].address;
            this.ComArea = this.AppletBaseAddr + 0x40L;
            Firmware.Block lastBlock = appf.blocks[appf.blocks.Count - 1];
            this.BufferAddr = lastBlock.address + lastBlock.data.Length + 0x1000L;
            int blockIndex = 0;
            chunkAddress = this.AppletBaseAddr;
            int index = 0;
            // Adjacent blocks are packed into this buffer, and each must fit at the current index
            // or Array.Copy throws. Every flush writes and verifies all 128 bytes, whatever index
            // has reached, and the buffer is not cleared between chunks.
            byte[] buffer = new byte[0x80];
            while (blockIndex < appf.blocks.Count)
            {
                Firmware.Block data = appf.blocks[blockIndex];
                Firmware.Block block = (blockIndex + 1 == appf.blocks.Count) ? null : appf.blocks[blockIndex + 1];
                int length = data.data.Length;
                Array.Copy(data.data, 0, buffer, index, length);
                index += length;
                // Flush when there is no next block, when the next block would push past 128
                // bytes, or when it does not start where this one ends. Example: 64-byte blocks at
                // 0x100 and 0x140 share a chunk, and a block at 0x200 starts a new one.
                if ((block == null) || ((index + block.data.Length) > 0x80) || ((data.address + length) != block.address))
                {
                    tries = 0;
                    do
                    {
                        tries++;
                        // Write and read-back repeat, up to 10 tries, until SAMBA_Verify matches;
                        // SAMBA_Write's own result is not checked.
                        this.SAMBA_Write(chunkAddress, ref buffer);
                    }
                    while (!this.SAMBA_Verify(chunkAddress, ref buffer) && (tries < 10));
                    if (tries == 10)
                    {
                        throw new Exception("Failed to write data after 10 retries");
                    }
                    index = 0;
                    if (block != null)
                    {
                        chunkAddress = block.address;
                    }
                    this.ReportProgress(blockIndex, appf.blocks.Count);
                }
                blockIndex++;
            }
            try
            {
                // INIT goes out with three zero arguments before the applet is run, ahead of any
                // firmware WRITE.
                this.SW.Write("S{0:X},{1}#", this.ComArea, (uint) AppletCommand.APPLET_CMD_INIT);
                this.WaitFor('>', 0x3e8);
                this.SW.Write("S{0:X},{1}#", this.ComArea + 8L, 0u);
                this.WaitFor('>', 0x3e8);
                this.SW.Write("S{0:X},{1}#", this.ComArea + 12L, 0u);
                this.WaitFor('>', 0x3e8);
                this.SW.Write("S{0:X},{1}#", this.ComArea + 0x10L, 0u);
                this.WaitFor('>', 0x3e8);
                this.RunApplet();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void Upload(Firmware f)
        {
            this.mInputFirmware = f;
            int index = 0;
            // This runs before the block count is checked, so even an empty image sends N#.
            this.PreamblePrepare();
            if (f.blocks.Count < 1)
            {
                throw new InvalidDataException("Invalid firmware");
            }
            this.FirmwareBaseAddr = f.blocks[0].address;
            while (index < f.blocks.Count)
            {
                this.SendFirmwareBlock(f, ref index);
            }
            try
            {
                // GPNVM is sent with arguments 1 and 1.
                this.SW.Write("S{0:X},{1}#", this.ComArea, (uint) AppletCommand.APPLET_CMD_GPNVM);
                this.WaitFor('>', 0x3e8);
                this.SW.Write("S{0:X},{1}#", this.ComArea + 8L, 1u);
                this.WaitFor('>', 0x3e8);
                this.SW.Write("S{0:X},{1}#", this.ComArea + 12L, 1u);
                this.WaitFor('>', 0x3e8);
                this.RunApplet();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Each chunk at address A is staged at BufferAddr + (A - batchStart), so gaps keep their
        /// spacing, and batchLength runs from batchStart to the end of the last chunk. Example:
        /// with FirmwareBaseAddr 0x400000, a batch starting at 0x401000 and a chunk at 0x401080,
        /// the chunk goes to BufferAddr + 0x80 and WRITE gets offset 0x1000.
        /// </summary>
        private void SendFirmwareBlock(Firmware f, ref int startBlockIndex)
        {
            int tries;
            int index;
            long batchStart;
            long batchLength = 0L;
            batchStart = f.blocks[startBlockIndex].address;
            long chunkAddress = batchStart;
            index = 0;
            byte[] buffer = new byte[0x80];
            while ((startBlockIndex < f.blocks.Count) && (batchLength < this.BufferSize))
            {
                Firmware.Block data = f.blocks[startBlockIndex];
                Firmware.Block block2 = (startBlockIndex + 1 == f.blocks.Count) ? null : f.blocks[startBlockIndex + 1];
                int length = data.data.Length;
                Array.Copy(data.data, 0, buffer, index, length);
                index += length;
                // True when adding the next block would make the batch, measured from batchStart,
                // longer than BufferSize; that block then opens the next call's batch.
                bool batchFull = (block2 != null) && ((((chunkAddress + index) + block2.data.Length) - batchStart) > this.BufferSize);
                if ((block2 == null) || ((index + block2.data.Length) > 0x80) || ((data.address + length) != block2.address) || ((((chunkAddress + index) + block2.data.Length) - batchStart) > this.BufferSize))
                {
                    tries = 0;
                    long i;
                    do
                    {
                        tries++;
                        i = (chunkAddress + this.BufferAddr) - batchStart;
                        this.SAMBA_Write(i, ref buffer);
                    }
                    while (!this.SAMBA_Verify(i, ref buffer) && (tries < 10));
                    if (tries == 10)
                    {
                        throw new Exception("Failed to write data after 10 retries");
                    }
                    batchLength = (chunkAddress + index) - batchStart;
                    index = 0;
                    if (block2 != null)
                    {
                        chunkAddress = block2.address;
                    }
                    this.ReportProgress(startBlockIndex, f.blocks.Count);
                    if (batchFull)
                    {
                        // The index is stepped past the current block here because break skips the
                        // increment at the end of the loop.
                        startBlockIndex++;
                        break;
                    }
                }
                startBlockIndex++;
            }
            try
            {
                // WRITE receives the staging address, the batch length and the batch offset, each
                // cast to uint and written in decimal.
                this.SW.Write("S{0:X},{1}#", this.ComArea, (uint) AppletCommand.APPLET_CMD_WRITE);
                this.WaitFor('>', 0x3e8);
                this.SW.Write("S{0:X},{1}#", this.ComArea + 8L, (uint) this.BufferAddr);
                this.WaitFor('>', 0x3e8);
                this.SW.Write("S{0:X},{1}#", this.ComArea + 12L, (uint) batchLength);
                this.WaitFor('>', 0x3e8);
                this.SW.Write("S{0:X},{1}#", this.ComArea + 0x10L, (uint) (batchStart - this.FirmwareBaseAddr));
                this.WaitFor('>', 0x3e8);
                this.RunApplet();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, zero start value and no final XOR, most significant bit
        /// first, returned high byte then low byte. Bits above 16 are never masked, but only bit 15
        /// is tested and only the low 16 bits are returned, so they cannot change the result. The
        /// index is a byte, so length must stay below 256; the buffers here are 128 bytes.
        /// </summary>
        private byte[] SM_Crc16(byte[] data, int length)
        {
            uint crc = 0;
            byte index = 0;
            while (index < length)
            {
                crc = crc ^ ((uint) data[index++] << 8);
                byte bit;
                for (bit = 8; bit > 0; bit = (byte) (bit - 1))
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (crc << 1) ^ 0x1021;
                        continue;
                    }
                    crc = crc << 1;
                }
            }
            return new byte[] { (byte) (crc >> 8), (byte) crc };
        }

        private bool SAMBA_Write(long address, ref byte[] expectedData)
        {
            byte[] bytes;
            try
            {
                if (this.SupportsCrcCommand)
                {
                    // CRC path: the S header, then mCrcCmd, the data and its two CRC bytes, then
                    // an ASCII ACK (0x06) is awaited before N# brings back the '>' prompt.
                    bytes = this.SM_Crc16(expectedData, expectedData.Length);
                    this.SW.Write("S{0:X},{1:X}#", address, expectedData.Length);
                    this.Stream.Write(this.mCrcCmd, 0, this.mCrcCmd.Length);
                    this.Stream.Write(expectedData, 0, expectedData.Length);
                    this.Stream.Write(bytes, 0, bytes.Length);
                    this.WaitFor('\x0006', 0x3e8);
                    this.SW.Write("N#");
                    this.WaitFor('>', 0x3e8);
                }
                else
                {
                    this.SW.Write("S{0:X},{1:X}#", address, expectedData.Length);
                    this.Stream.Write(expectedData, 0, expectedData.Length);
                    this.WaitFor('>', 0x3e8);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads one byte at a time until one equals c. The deadline is checked only after each
        /// ReadByte returns, and an end-of-stream -1 never matches, so that case ends in
        /// TimeoutException.
        /// </summary>
        private void WaitFor(char c, int timeoutMS)
        {
            int received;
            DateTime time = DateTime.Now + TimeSpan.FromMilliseconds(timeoutMS);
            do
            {
                received = this.Stream.ReadByte();
                if (DateTime.Now > time)
                {
                    throw new TimeoutException();
                }
            }
            while (received != c);
        }

        /// <summary>
        /// One 10 s deadline covers the whole read-back. Any exception or a single mismatching byte
        /// gives false.
        /// </summary>
        private bool SAMBA_Verify(long address, ref byte[] expectedData)
        {
            bool flag = false;
            byte[] buff = new byte[expectedData.Length];
            try
            {
                DateTime time = DateTime.Now + TimeSpan.FromMilliseconds(10000.0);
                if (this.SupportsCrcCommand)
                {
                    int bytesRead = 0;
                    this.SW.Write(string.Format("X{0:X},{1:X}#", address, buff.Length));
                    do
                    {
                        // The five bytes ahead of the data are read into mVersionCmd and are not
                        // compared.
                        bytesRead += this.Stream.Read(this.mVersionCmd, bytesRead, 5 - bytesRead);
                        if (DateTime.Now > time)
                        {
                            throw new TimeoutException();
                        }
                    }
                    while (bytesRead < 5);
                    bytesRead = 0;
                    do
                    {
                        bytesRead += this.Stream.Read(buff, bytesRead, buff.Length - bytesRead);
                        if (DateTime.Now > time)
                        {
                            throw new TimeoutException();
                        }
                    }
                    while (bytesRead < buff.Length);
                    this.SW.Write("N#");
                    this.WaitFor('>', 0x3e8);
                }
                else
                {
                    int bytesRead = 0;
                    this.SW.Write(string.Format("R{0:X},{1:X}#", address, expectedData.Length));
                    // Skips the echoed command up to its carriage return, so only data bytes are
                    // read into buff.
                    this.WaitFor('\r', 0x3e8);
                    do
                    {
                        bytesRead += this.Stream.Read(buff, bytesRead, buff.Length - bytesRead);
                        // Here running out of time returns false instead of throwing; the result
                        // is the same false either way.
                        if ((DateTime.Now > time) && (bytesRead < buff.Length))
                        {
                            return false;
                        }
                    }
                    while (bytesRead < buff.Length);
                    this.WaitFor('>', 0x3e8);
                }
                for (int i = 0; i < expectedData.Length; i++)
                {
                    if (buff[i] != expectedData[i])
                    {
                        return false;
                    }
                }
                flag = true;
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        private void Terminal_ClearBuffer()
        {
            this.SW.Write("N#");
            this.WaitFor('\r', 0x3e8);
        }

        public override bool WaitVersion()
        {
            throw new NotImplementedException();
        }

        public override int MinEstimatedDurationMinutes =>
            2;

        /// <summary>
        /// versionString must hold at least 14 characters, or Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override string VersionString =>
            this.versionString.Substring(0, 14);

        public enum AppletCommand
        {
            APPLET_CMD_INIT,
            APPLET_CMD_FULL_ERASE,
            APPLET_CMD_WRITE,
            APPLET_CMD_READ,
            APPLET_CMD_LOCK,
            APPLET_CMD_UNLOCK,
            APPLET_CMD_GPNVM,
            APPLET_CMD_SECURITY,
            APPLET_CMD_BUFFER_ERASE,
            APPLET_CMD_BINARY_PAGE,
            APPLET_CMD_LIST_BAD_BLOCKS = 0x10,
            APPLET_CMD_TAG_BLOCK,
            APPLET_CMD_READ_UNIQUE_ID,
            APPLET_CMD_ERASE_BLOCKS,
            APPLET_CMD_BATCH_ERASE,
            APPLET_CMD_RESET
        }

        public enum AppletCommType
        {
            USB_COM_TYPE,
            DBGU_COM_TYPE,
            JTAG_COM_TYPE
        }

        public enum AppletResponse
        {
            APPLET_SUCCESS,
            APPLET_DEV_UNKNOWN,
            APPLET_WRITE_FAIL,
            APPLET_READ_FAIL,
            APPLET_PROTECT_FAIL,
            APPLET_UNPROTECT_FAIL,
            APPLET_ERASE_FAIL,
            APPLET_NO_DEV,
            APPLET_ALIGN_ERROR,
            APPLET_BAD_BLOCK,
            APPLET_FAIL = 15
        }
    }
}
