/*
 * Uploads firmware over a byte stream using a framed binary protocol. WriteCommand wraps each
 * single-letter command in a packet made of a header, a length, the payload and a checksum. Most
 * commands then block in WaitReply until an acknowledge byte arrives. Upload writes each block as
 * one 'W' packet and finishes with a run command at 0xff00. GetVersion reads a 25-byte reply that
 * must start with "!;G". Reset writes a fixed sequence straight to the stream and then reads that
 * version reply.
 */
using CalnoRen.Comm;
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace CalnoRen.Windows.Comm
{
	//http://www.keil.com/dd/docs/datashts/analog/adc/aducm360.pdf
	public partial class ADUCUploader : FirmwareUploader
	{
		public readonly Stream Stream;

		public ADUCUploader(Stream s)
		{
			Stream = s;
		}

		private string versionString;
		/// <summary>
		/// Returns the first 14 characters of the 25-byte reply, so GetVersion must have run first;
		/// otherwise versionString is null.
		/// </summary>
		public override string VersionString { get { return versionString.Substring(0, 14); } }

		public override int MinEstimatedDurationMinutes
		{
			get { return 2; }
		}

		public override void Upload(Firmware f)
		{

			int i = 0;
			foreach (Firmware.Block b in f.blocks)
			{
				// Each block must be acknowledged before the next is sent. Progress is reported
				// with the zero-based block index.
				WriteCode(b.address, b.data);
				ReportProgress(i, f.blocks.Count);
				i++;
			}

			RunFirmware();
		}

		private void WriteCode(long address, byte[] data)
		{
			// The packet is the command letter, a 24-bit big-endian address and then the data, so
			// address 0x012345 becomes 0x01, 0x23, 0x45. Bits above 24 are dropped.
			byte[] writecode = new byte[data.Length + 4];
			writecode[0] = Convert.ToByte('W');

			// The % 256 keeps each byte in range for Convert.ToByte. A negative address still
			// yields a negative remainder, and that throws OverflowException.
			writecode[1] = Convert.ToByte((address >> 16) % 256);
			writecode[2] = Convert.ToByte((address >> 8) % 256);
			writecode[3] = Convert.ToByte(address % 256);
			for (int i = 0; i < data.Length; i++)
				writecode[i + 4] = data[i];

			WriteCommand(writecode);
			WaitReply();
		}

		public void WriteData(long address, byte[] data)
		{
			byte[] writedata = new byte[data.Length + 4];
			writedata[0] = Convert.ToByte('E');

			writedata[1] = Convert.ToByte((address >> 16) % 256);
			writedata[2] = Convert.ToByte((address >> 8) % 256);
			writedata[3] = Convert.ToByte(address % 256);
			for (int i = 0; i < data.Length; i++)
				writedata[i + 4] = data[i];

			WriteCommand(writedata);
			WaitReply();
		}

		public void SendReset()
		{
			// Written raw rather than through WriteCommand, so it has no header or checksum and no
			// reply is awaited.
			byte[] r182 = new byte[4];
			r182[0] = Convert.ToByte('!');
			r182[1] = Convert.ToByte('Z');
			r182[2] = 0x00;
			r182[3] = Convert.ToByte(0xA6);
			Stream.Write(r182,0,r182.Length);
		}

		public override void Reset()
		{
			SendReset();
			GetVersion();
		}

		public override bool WaitVersion()
		{
			try
			{
				// Any failure, including EndOfStreamException from a closed stream, is turned into
				// false.
				GetVersion();
			}
			catch
			{
				return false;
			}
			return true;
            
		}

		private void GetVersion()
		{
			// Reads until 25 bytes are buffered. After each read, leading bytes are shifted out
			// one at a time until the buffer starts with "!;G" or fewer than 3 bytes remain. For
			// example, "xx!;G…" loses two bytes, and the loop then reads more to refill the
			// buffer.
			byte[] b = new byte[25];
			int ntotalread = 0;
			while (ntotalread < b.Length)
			{
				//.NET: Reads up to count bytes from this stream into buffer starting at the byte offset position. 
				//The current position within this stream is advanced by the number of bytes read
				int nread = Stream.Read(b, ntotalread, b.Length - ntotalread);
				// A read of zero bytes means the stream has ended, so the method throws instead of
				// looping.
				if (nread == 0)
					throw new EndOfStreamException();
				ntotalread += nread;
				while (ntotalread >= 3 && !Encoding.ASCII.GetString(b, 0, 3).Equals("!;G"))
				{
					for (int i = 0; i < ntotalread - 1; i++)
						b[i] = b[i + 1];
					ntotalread--;
				}
            }

			versionString = Encoding.ASCII.GetString(b, 0, b.Length);
		}

		private void WaitReply()
		{
			int reply;

            while (true)
			{
				reply = 0;
				try
				{
					reply = Stream.ReadByte();
				}
				catch (CALVOLORPort.CALVOLORException ex)
				{
					reply = -1;
					Debug.WriteLine("Unexpected CALVOLORException in DATAChunckArgs.OnReceived: " + ex.Message + "; Inner exception: " +
						ex.InnerException + " Always return -1 (= Wait for a new package in DATAChunckArgs.OnReceived)", "DATAChunckArgs");
				}
				
                // -1 (end of stream, or a port exception) and 0xff are read past. 6 (ACK) returns,
                // 7 (NAK) throws DeviceErrorException, and any other value throws.
                if (reply <= 6)
				{
					if (reply == -1) //wait
						continue;

                    //The received message is
					//ACK (6)	The received message is correct.
					if (reply == 6)
						return;
					else  //No other options thus far
						throw new Exception("Unknown certificate reply: " + reply);
				}
				else
				{
					//NAK (7)	The received message was incorrect or corrupt. 
					//Retransmit should have been requested and the counter was refreshed but for some reason failed.
					if (reply == 7)
						throw new DeviceErrorException();
					else if (reply == 0xff)
					{
                        continue;
                    }
                    else {
					    //There is no other option for a reply to come
                        throw new Exception("Unknown certificate reply: " + reply);
                    }
				}
			}
		}

		private void WriteCommand(byte[] command)
		{
			// Packet layout is 7, 14, N, then N command bytes, then a checksum, for N+4 bytes in
			// total.
			byte[] writecommand = new byte[4 + command.Length];
			writecommand[0] = 7; //request header
			writecommand[1] = 14;//request length: byte size data packet minus 3
			writecommand[2] = Convert.ToByte(command.Length); //num of bytes

			int i;
			for (i = 0; i < command.Length; i++)
			{
				writecommand[3 + i] = command[i];
			}

            long cs = 0;
			// Sums the length byte and the payload, but not the header bytes or the checksum slot.
			// The checksum is the two's complement, so those bytes plus the checksum add to 0 mod
			// 256. For 'C' (0x43) with N=1: 1+0x43=0x44, and the checksum is 0xBC.
			for (i = 2; i < writecommand.Length - 1; i++)
			{
				cs += writecommand[i];
			}
			cs %= 256;

			writecommand[command.Length + 3] = Convert.ToByte((256 - cs) % 256);

			Stream.Write(writecommand,0,writecommand.Length);

			
		}

		public override void ClearCodeMemory()
		{
			byte[] c = new byte[1];
			c[0] = Convert.ToByte('C');

			WriteCommand(c);
			WaitReply();
		}

		public override void ClearCodeDataMemory()
		{
			byte[] a = new byte[1];
			a[0] = Convert.ToByte('A');

			WriteCommand(a);
			WaitReply();
		}

		public override void RunFirmware()
		{
			// The default address 0xff00 is encoded as 0x00, 0xFF, 0x00.
			RunFirmware(0xff00);
		}

        public void RunFirmware(long address)
		{
			byte[] u = new byte[4];
			u[0] = Convert.ToByte('U');
			u[1] = Convert.ToByte((address >> 16) % 256);
            u[2] = Convert.ToByte((address >> 8) % 256);
            u[3] = Convert.ToByte(address % 256);
            // No reply is awaited after the run command.
            WriteCommand(u);
        }
    }
}
