/*
 * Uploads firmware to a SAM-BA style boot monitor over a mixed text and binary serial protocol.
 * Each command is an ASCII string ending in '#', and the device answers with a '>' prompt.
 * UploadApplet first copies a helper applet into RAM in verified 128-byte packets and starts it
 * through a mailbox just past its start. Upload then streams the firmware into a RAM buffer behind
 * the applet, one chunk at a time. After each chunk it writes a command and its arguments into the
 * mailbox and starts the applet with GO. UploadApplet must run before Upload, Reset or RunApplet,
 * because it sets the addresses they use.
 */
using System;
using System.IO;
using System.Diagnostics;
using CalnoRen;
using CalnoRen.Comm;
namespace CalnoRen.Windows.Comm
{
  public class SAMBAUploader : CalnoRen.Comm.FirmwareUploader
  {
    /// <summary>
    /// Raw byte channel used for packets, CRC bytes, read-back data and waiting for reply
    /// characters; the ASCII commands go through writer.
    /// </summary>
    public readonly Stream Stream;
    private readonly StreamReader reader;
    private readonly StreamWriter writer;
    /// <summary>
    /// When set, SendData frames each packet with packetHeader and a CRC-16, and VerifyData expects
    /// a 5-byte header before the read-back data.
    /// </summary>
    private readonly bool useCrcTransfer;
    /// <summary>
    /// Largest span of flash addresses, in bytes, that one UploadChunk call stages in RAM before
    /// handing it to the applet.
    /// </summary>
    private int appletBufferSize;
    private long appletAddress;
    /// <summary>
    /// Set 64 bytes past appletAddress. The word at offset 0 takes an AppletCommand value, and
    /// offsets 8, 12 and 16 take its arguments.
    /// </summary>
    private long mailboxAddress;
    /// <summary>
    /// RAM staging area, 4096 bytes past the end of the applet's last block.
    /// </summary>
    private long bufferAddress;
    /// <summary>
    /// Address of the first firmware block; the flash offsets passed to the applet are relative to
    /// it.
    /// </summary>
    private long flashStartAddress;
    private CalnoRen.Comm.Firmware firmware;
    private byte[] replyHeader;
    private byte[] packetHeader;
    private string versionResponse;
    public override string VersionString
    {
      get
      {
        // Throws if the stored response is null or shorter than 14 characters.
        return versionResponse.Substring(0, 14);
      }
    }

    public override int MinEstimatedDurationMinutes
    {
      get
      {
        return 2;
      }
    }

    public const string SAM_BA_APPLETS_VERSION = "2.14";

    /// <summary>
    /// These numbers are what gets written into the mailbox command word, e.g. APPLET_CMD_WRITE is
    /// 2 and APPLET_CMD_RESET is 21.
    /// </summary>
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
      APPLET_CMD_BINARY_PAGE = 9,
      APPLET_CMD_LIST_BAD_BLOCKS = 16,
      APPLET_CMD_TAG_BLOCK = 17,
      APPLET_CMD_READ_UNIQUE_ID = 18,
      APPLET_CMD_ERASE_BLOCKS = 19,
      APPLET_CMD_BATCH_ERASE = 20,
      APPLET_CMD_RESET = 21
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

    /// <summary>
    /// Writes the applet image to the addresses given in its blocks and derives the mailbox and
    /// buffer addresses from them. It then runs the applet with command 0 (APPLET_CMD_INIT) and
    /// zeroed arguments. An empty image throws InvalidDataException, and a packet that does not
    /// verify within ten sends throws Exception.
    /// </summary>
    public void UploadApplet(CalnoRen.Comm.Firmware appf)
    {
      if (appf.blocks.Count < 1)
        throw new InvalidDataException("Can't send empty firmware file.");
      SetNormalMode();
      appletAddress = appf.blocks[0].address;
      mailboxAddress = appletAddress + 64L;
      CalnoRen.Comm.Firmware.Block lastBlock = appf.blocks[appf.blocks.Count - 1];
      // Example: a last block at 0x20001F00 holding 256 bytes ends at 0x20002000, so the buffer
      // starts at 0x20003000.
      bufferAddress = lastBlock.address + (long)lastBlock.data.Length + 4096L;
      long num3 = appletAddress;
      int index1 = 0;
      // Packet buffer; consecutive blocks are gathered here and sent together, starting at num3.
      byte[] numArray = new byte[128];
      for (int index2 = 0; index2 < appf.blocks.Count; ++index2)
      {
        CalnoRen.Comm.Firmware.Block block = appf.blocks[index2];
        CalnoRen.Comm.Firmware.Block block2 = index2 + 1 == appf.blocks.Count ? (CalnoRen.Comm.Firmware.Block) null : appf.blocks[index2 + 1];
        int length = block.data.Length;
        Array.Copy(block.data, 0, numArray, index1, length);
        index1 = index1 + length;
        // A packet is flushed when there is no next block, the next block would overflow 128
        // bytes, or it does not start where this one ends. For example, eight contiguous 16-byte
        // blocks fill the buffer exactly, and the ninth forces a flush.
        if (block2 == null || index1 + block2.data.Length > 128 || block.address + (long)length != block2.address)
        {
          int num4 = 0;
          // The result of SendData is not checked; only the read-back comparison decides whether
          // to send again.
          do
          {
            ++num4;
            Debug.WriteLine("Attempt {0} for block {1}", (object) index2, (object) num4);
            SendData(num3, ref numArray);
          }
          while (!VerifyData(num3, ref numArray) && num4 < 10);
          if (num4 == 10)
            throw new Exception("Could not upload flash program");
          index1 = 0;
          // The next packet starts at the next block's own address, so a gap between blocks is
          // skipped.
          if (block2 != null)
            num3 = block2.address;
          ReportProgress(index2, appf.blocks.Count);
        }
        else if (index2 >= appf.blocks.Count)
          throw new Exception("Faulty firmware");
      }
      int num5 = 0;
      try
      {
        ++num5;
        // Clears the command word and three argument words before GO, so the applet sees command 0
        // with zero arguments.
        writer.Write("S{0:X8},{1:X}#", (object) mailboxAddress, (object) 0U);
        WaitForChar('>', 1000);
        writer.Write("S{0:X8},{1:X}#", (object) (mailboxAddress + 8L), (object) 0U);
        WaitForChar('>', 1000);
        writer.Write("S{0:X8},{1:X}#", (object) (mailboxAddress + 12L), (object) 0U);
        WaitForChar('>', 1000);
        writer.Write("S{0:X8},{1:X}#", (object) (mailboxAddress + 16L), (object) 0U);
        WaitForChar('>', 1000);
        RunApplet();
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Could not run applet!\n{0}", ex.Message);
        throw new Exception("Could not run applet", ex);
      }
      if (num5 == 10)
        throw new Exception("Could not run applet");
    }

    /// <summary>
    /// Uses the mailbox, buffer and applet addresses set by UploadApplet. After all chunks are
    /// written it sends command 6 (APPLET_CMD_GPNVM in the enum) with arguments 1 and 1 and runs
    /// the applet once more.
    /// </summary>
    public override void Upload(CalnoRen.Comm.Firmware f)
    {
      firmware = f;
      int c = 0;
      SetNormalMode();
      if (f.blocks.Count < 1)
        throw new InvalidDataException("Can't send empty firmware file.");
      flashStartAddress = f.blocks[0].address;
      // UploadChunk advances c past the blocks it placed, so the loop ends once c reaches the
      // block count.
      while (c < f.blocks.Count)
        this.UploadChunk(f, ref c);
      int num = 0;
      try
      {
        ++num;
        this.writer.Write("S{0:X8},{1:X}#", (object) this.mailboxAddress, (object) 6U);
        this.WaitForChar('>', 1000);
        this.writer.Write("S{0:X8},{1:X}#", (object) (this.mailboxAddress + 8L), (object) 1U);
        this.WaitForChar('>', 1000);
        this.writer.Write("S{0:X8},{1:X}#", (object) (this.mailboxAddress + 12L), (object) 1U);
        this.WaitForChar('>', 1000);
        this.RunApplet();
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Could not run applet!\n{0}", ex.Message);
        throw new Exception("Could not run applet", ex);
      }
      if (num == 10)
        throw new Exception("Could not run applet");
    }

    /// <summary>
    /// Copies blocks from index i into the RAM buffer at the same offsets they have from the
    /// chunk's first address. The applet then writes num2 bytes from there to flash offset address1
    /// - flashStartAddress, using command 2 (APPLET_CMD_WRITE). On return, i indexes the first
    /// block not yet sent.
    /// </summary>
    private void UploadChunk(CalnoRen.Comm.Firmware firmware, ref int i)
    {
      long num2 = 0;
      long address1 = firmware.blocks[i].address;
      long num3 = address1;
      int num4 = 0;
      byte[] numArray = new byte[128];
      for (; i < firmware.blocks.Count && num2 < (long) this.appletBufferSize; ++i)
      {
        CalnoRen.Comm.Firmware.Block block1 = firmware.blocks[i];
        CalnoRen.Comm.Firmware.Block block2 = i + 1 == firmware.blocks.Count ? (CalnoRen.Comm.Firmware.Block) null : firmware.blocks[i + 1];
        int length = block1.data.Length;
        Array.Copy(block1.data, 0, numArray, num4, length);
        num4 += length;
        // Adds a fourth flush reason to those in UploadApplet: the next block would end more than
        // appletBufferSize bytes past address1.
        if (block2 == null || num4 + block2.data.Length > 128 || (block1.address + (long) length != block2.address || num3 + (long) num4 + (long) block2.data.Length - address1 > (long) this.appletBufferSize))
        {
          int attempt = 0;
          long target;
          do
          {
            ++attempt;
            Debug.WriteLine("Attempt {0} for block {1}", (object) i, (object) attempt);
            // Example: with address1 at 0x400000 and num3 at 0x400080, the packet goes to
            // bufferAddress + 0x80.
            target = num3 + this.bufferAddress - address1;
            this.SendData(target, ref numArray);
          }
          while (!this.VerifyData(target, ref numArray) && attempt < 10);
          if (attempt == 10)
            throw new Exception(StringResolver.LookupString(-1962103458));
          // Number of bytes from the chunk start to the end of the packet just sent. This becomes
          // the length given to the applet, so gaps between blocks are counted.
          num2 = num3 + (long) num4 - address1;
          num4 = 0;
          if (block2 != null)
            num3 = block2.address;
          this.ReportProgress(i, firmware.blocks.Count);
          // The break skips the loop's ++i, so i is advanced here; the next chunk then starts with
          // the following block instead of resending this one.
          if (block2 != null && num3 + (long) block2.data.Length - address1 > (long) this.appletBufferSize)
          {
            ++i;
            break;
          }
        }
        else if (i >= firmware.blocks.Count || num2 >= (long) this.appletBufferSize)
          throw new Exception("Faulty firmware");
      }
      int num5 = 0;
      try
      {
        ++num5;
        this.writer.Write("S{0:X8},{1:X}#", (object) this.mailboxAddress, (object) 2U);
        this.WaitForChar('>', 1000);
        this.writer.Write("S{0:X8},{1:X}#", (object) (this.mailboxAddress + 8L), (object) (uint) this.bufferAddress);
        this.WaitForChar('>', 1000);
        this.writer.Write("S{0:X8},{1:X}#", (object) (this.mailboxAddress + 12L), (object) (uint) num2);
        this.WaitForChar('>', 1000);
        // Flash offset truncated to 32 bits, e.g. a chunk starting 0x2000 past flashStartAddress
        // sends 2000 in hex.
        this.writer.Write("S{0:X8},{1:X}#", (object) (this.mailboxAddress + 16L), (object) (uint) (address1 - this.flashStartAddress));
        this.WaitForChar('>', 1000);
        this.RunApplet();
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Could not run applet!\n{0}", ex.Message);
        throw new Exception("Could not run applet", ex);
      }
      if (num5 == 10)
        throw new Exception("Could not run applet");
    }

    /// <summary>
    /// Sends GO with the applet address and waits up to a second for the prompt. Any exception from
    /// the wait is discarded, so the method returns normally even when no prompt arrives.
    /// </summary>
    public void RunApplet()
    {
      this.writer.Write("GO {0:X}#", (object) this.appletAddress);
      try
      {
        this.WaitForChar('>', 1000);
      }
      catch
      {
      }
    }

    public override void RunFirmware()
    {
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
      // Writes APPLET_CMD_RESET into the command word without touching the argument words.
      this.writer.Write("S{0:X8},{1:X}#", (object) this.mailboxAddress, (object) (uint) SAMBAUploader.AppletCommand.APPLET_CMD_RESET);
      this.WaitForChar('>', 1000);
      this.RunApplet();
    }

    public override bool WaitVersion()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Computes CRC-16/XMODEM: polynomial 0x1021, initial value 0, most significant bit first. The
    /// result is returned high byte first.
    /// </summary>
    private byte[] ComputeCrc16(byte[] dataBuffer, int length)
    {
      byte num1 = 0;
      uint num2 = 0;
      while (num1 < length)
      {
        num2 ^= (uint) dataBuffer[(int) num1++] << 8;
        byte num3 = 8;
        byte num4;
        do
        {
          if (((int) num2 & 32768) != 0)
            num2 = num2 << 1 ^ 4129U;
          else
            num2 <<= 1;
          num4 = (byte) ((uint) num3 - 1U);
          num3 = num4;
        }
        while (num4 > (byte) 0);
      }
      return new byte[2]
      {
        (byte) ((num2 & 65280U) >> 8),
        (byte) ((num2 & (uint) byte.MaxValue) >> 0)
      };
    }

    /// <summary>
    /// Writes one packet to address, returning false instead of throwing when any step fails, such
    /// as a missing ACK or prompt.
    /// </summary>
    private bool SendData(long address, ref byte[] data)
    {
      try
      {
        if (this.useCrcTransfer)
        {
          byte[] crc16 = this.ComputeCrc16(data, data.Length);
          this.writer.Write("S{0:X8},{1:X}#", (object) address, (object) data.Length);
          this.Stream.Write(this.packetHeader, 0, this.packetHeader.Length);
          this.packetHeader[1]++;
          this.packetHeader[1]--;
          this.Stream.Write(data, 0, data.Length);
          this.Stream.Write(crc16, 0, crc16.Length);
          // Byte 6 is the ASCII ACK sent after the packet and CRC arrive; the code then sends "Y#"
          // and waits for the prompt.
          this.WaitForChar((char) 6, 1000);
          this.writer.Write("Y#");
          this.WaitForChar('>', 1000);
        }
        else
        {
          this.writer.Write("S{0:X8},{1:X}#", (object) address, (object) data.Length);
          this.Stream.Write(data, 0, data.Length);
          this.WaitForChar('>', 1000);
        }
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Could not send data\n{0}", ex.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Reads single bytes until ch arrives. The deadline is checked only after each read returns,
    /// so a read that blocks delays the timeout. A -1 end-of-stream result never matches and keeps
    /// the loop going until the deadline.
    /// </summary>
    private void WaitForChar(char ch, int timeoutDurationMS)
    {
      DateTime now = DateTime.Now;
      DateTime dateTime = now + TimeSpan.FromMilliseconds((double) timeoutDurationMS);
      int num;
      do
      {
        num = this.Stream.ReadByte();
        if (DateTime.Now > dateTime)
          throw new TimeoutException();
      }
      while (num != (int) ch);
    }

    /// <summary>
    /// Reads data.Length bytes back from address and returns true only when every byte equals the
    /// one in data. Both modes share a 10-second deadline started before the read command.
    /// </summary>
    private bool VerifyData(long address, ref byte[] data)
    {
      int index1 = 0;
      DateTime time;
      DateTime now;
      byte[] numArray1;
      bool flag = false;
      numArray1 = new byte[data.Length];
      try
      {
        now = DateTime.Now;
        time = now + TimeSpan.FromMilliseconds(10000.0);
        if (this.useCrcTransfer)
        {
          index1 = 0;
          this.writer.Write(string.Format("R{0:X8},{1:X}#", (object) address, (object) numArray1.Length));
          do
          {
            // The 5-byte reply header lands in replyHeader and is not checked.
            index1 += this.Stream.Read(this.replyHeader, index1, 5 - index1);
            if (DateTime.Now > time)
            {
              Debug.Write("Timeout");
              throw new TimeoutException();
            }
          }
          while (index1 < 5);
          index1 = 0;
          do
          {
            index1 += this.Stream.Read(numArray1, index1, numArray1.Length - index1);
            if (DateTime.Now > time)
            {
              Debug.Write("Timeout");
              throw new TimeoutException();
            }
          }
          while (index1 < numArray1.Length);
          this.writer.Write("Y#");
          this.WaitForChar('>', 1000);
        }
        else
        {
          int index3 = 0;
          this.writer.Write(string.Format("R{0:X8},{1:X}#", (object) address, (object) data.Length));
          // In plain mode the read-back data follows the first carriage return.
          this.WaitForChar('\r', 1000);
          do
          {
            index3 += this.Stream.Read(numArray1, index3, numArray1.Length - index3);
            // A timeout here returns false directly; in the CRC branch the TimeoutException is
            // caught below, with the same result.
            if (DateTime.Now > time && index3 < numArray1.Length)
            {
              Debug.Write("Timeout");
              return false;
            }
          }
          while (index3 < numArray1.Length);
          this.WaitForChar('>', 1000);
        }
        Debug.WriteLine(string.Format("Roundtrip time: {0:0.00} ms", (object) DateTime.Now.Subtract(now).TotalMilliseconds));
        for (int index6 = 0; index6 < data.Length; ++index6)
        {
          if (numArray1[index6] != data[index6])
            return false;
        }
        flag = true;
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Could not send data\n{0}", ex.Message);
        flag = false;
      }
      return flag;
    }

    private void SendSyncCommand()
    {
      this.writer.Write("K{#");
      this.WaitForChar('\r', 1000);
    }

    /// <summary>
    /// Sends "N#" and waits for the prompt; a failure is only logged, so the caller carries on
    /// either way.
    /// </summary>
    private void SetNormalMode()
    {
      int num = 0;
      try
      {
        this.writer.Write("N#");
        this.WaitForChar('>', 1000);
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Could not StartVersion applet\n{0}", ex.Message);
      }
      if (num == 10)
        throw new Exception("Could not run check applet");
    }
  }
}
