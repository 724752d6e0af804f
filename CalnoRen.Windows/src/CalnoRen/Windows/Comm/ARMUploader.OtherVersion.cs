/*
 * Uploads firmware over a stream using a text line protocol. A UTF-8 reader and an autoflushing
 * writer share that stream. Upload first sends an abort sequence and then writes each 32-bit word
 * of each block as a "G address value" line. It reads each word back with "R address" and retries
 * up to 10 times before throwing. At the end it jumps to the firmware's jump address. Reset pulses
 * DTR on a serial stream. Version queries and memory clears throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using CalnoRen.Comm;

namespace CalnoRen.Windows.Comm
{
	public class ARMUploader : FirmwareUploader
	{
		public readonly Stream Stream;
		private readonly StreamReader reader;
		private readonly StreamWriter writer;

		public ARMUploader(Stream s)
		{
			this.Stream = s;
			this.reader = new StreamReader(s, Encoding.UTF8);
			this.writer = new StreamWriter(s, new UTF8Encoding(false));
			this.writer.AutoFlush = true;
		}

		public override string VersionString
		{
			get
			{
				return this.versionString.Substring(0, 14);
			}
		}

		public override int MinEstimatedDurationMinutes
		{
			get { return 10; }
		}

		/// <summary>
		/// Kept by Upload because the parameterless RunFirmware reads its jump address, so that
		/// overload depends on Upload having run first.
		/// </summary>
		Firmware f;
		private string versionString;

		//"STLink":
		//ST - usb-serial converter only (8x2 lines)
		//Chip - STM32 Cortex M4
		public override void Upload(Firmware f)
		{
			this.f = f;
			// for MethodSCRIPT, first send an abort byte-sequence = 's' + 0x7f, to make sure
			// the device is not in receiving commands mode and will switch into test mode on purpose.
			// ref: GR_CalnoRen2_Firmware_Upgrade _1.8_wA.pdf 	.. see page 12

			
			Stream.Flush();
			// 0x7F is a single byte in UTF-8, so the device receives 's', three 0x7F bytes and a
			// newline.
			this.writer.Write("s" + (char)0x7F + (char)0x7F + (char)0x7F + "\n");
			WaitReply();
			Thread.Sleep(100);

			long address;

			int i = 0;
			foreach (Firmware.Block block in f.blocks)
			{
				int offset = 0;
				// encode32 reads four bytes from offset, so a block length that is not a multiple
				// of four throws IndexOutOfRangeException on the last word.
				while (offset < block.data.Length)
				{
					int tries = 0;
					bool verified = false;
					// The loop leaves early only when the write is verified; after 10 failed
					// attempts it falls through to the exception.
					do
					{
						tries++;
						Debug.WriteLine("Uploading chunk {0} attempt {1}", new object[]{ i, tries });
						address = block.address + offset;

						long i1 = encode32(ref block.data, offset);
						bool sent = SendReplaceData(address, i1);

						// A short pause before reading the word back.
						Thread.Sleep(6);

						if (sent && VerifyData(address, encode32(ref block.data, offset)))
						{
							verified = true;
							break;
						}
					} while (tries < 10);

					if (!verified)
						throw new Exception("Error, after trying 10 times to upload firmware");

					offset+=4;
				}

				// Progress is reported once per block, not once per word.
				ReportProgress(i, f.blocks.Count);
				i++;
			}

			RunFirmware();

			Thread.Sleep(100);
			//do not read reply, since device going into reboot

		}

		public void RunFirmware(long address)
		{
			List<byte> s = new List<byte>();

			// Formatted as 8 uppercase hex digits, so 0x1234 is sent as "G00001234#\n". The bytes
			// are written to the stream directly, not through the writer.
			string addr = address.ToString("X8");

			s.Add(Convert.ToByte('G'));
			foreach (char ch in addr)
				s.Add(Convert.ToByte(ch));
			s.Add(Convert.ToByte('#'));
			s.Add(Convert.ToByte('\n'));

			Stream.Write(s.ToArray(), 0, s.Count);
		}

		public override void RunFirmware()
		{
			RunFirmware(f.JumpAddress());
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
			// Pulses DTR high and then low, 100 ms each. Any other stream type throws.
			if (this.Stream is CALVOLORStream)
			{
				(this.Stream as CALVOLORStream).Port.DTR = true;
				Thread.Sleep(100);
				(this.Stream as CALVOLORStream).Port.DTR = false;
				Thread.Sleep(100);
				return;
			}
			throw new NotSupportedException();
		}

		public override bool WaitVersion()
		{
			throw new NotSupportedException();
		}

		private long encode32(ref byte[] Data, int Offset)
		{
			// Little-endian: the bytes 0x78, 0x56, 0x34, 0x12 give 0x12345678.
			return (long)((ulong)Data[Offset + 3] << 24 | (ulong)Data[Offset + 2] << 16 | (ulong)Data[Offset + 1] << 8 | Data[Offset]);
		}

		/// <summary>
		/// Writes the unpadded hex address and value, such as "G 1000 12345678\n". It reports no
		/// failure; whether the write worked is judged by VerifyData.
		/// </summary>
		private bool SendReplaceData(long Address, long Value)
		{
			//input: Address, Value
			//output: boolean true if success
			this.writer.Write("G {0:X} {1:X}\n", Address, Value);
			return true;
		}

		/// <summary>Waits for a reply from the device.</summary>
		private bool WaitReply()
		{
			// Reads up to 10 characters and retries while nothing has arrived, for up to 1 second.
			// Returns false on timeout or when the reply contains '?'.
			char[] bndat = new char[10];
			DateTime starttime = DateTime.Now;
			bool stop = false;
			while (reader.ReadBlock(bndat,0,bndat.Length) == 0 && !stop)
			{
				TimeSpan elapsed = DateTime.Now.Subtract(starttime);
				stop = elapsed.TotalMilliseconds > 1000;
			}
			Debug.Write(String.Format("(Total time: {0:F0} ms - ", (DateTime.Now.Subtract(starttime)).TotalMilliseconds));
			string dstring = new string(bndat);
			return !stop && !dstring.Contains('?');
		}

		/// <summary>
		/// Sends "R address" and keeps reading until at least 13 characters arrive or 1 second
		/// passes. A '?' or a timeout gives false. Otherwise the 8 hex digits after the first 'x'
		/// are parsed: "…0x12345678" yields 0x12345678, which is compared with the expected word.
		/// An 'x' at index 0 is not matched.
		/// </summary>
		private bool VerifyData(long Address, long Data)
		{
			bool result = false;

			string s;
			writer.Flush();
			writer.Write("R {0:X}\n", Address);

			DateTime starttime = DateTime.Now;
			s = "";
			bool bTimeOut;
			do
			{
				s+=reader.ReadToEnd();
				TimeSpan elapsed = DateTime.Now.Subtract(starttime);
				bTimeOut = elapsed.TotalMilliseconds > 1000;
			}
			while (s.Length < 13 && !bTimeOut);
			Debug.Write(String.Format("(Total time: {0:F0} ms - ", (DateTime.Now.Subtract(starttime)).TotalMilliseconds));

			if (s.Contains('?'))
				return false;

			if (bTimeOut)
			{
				Debug.WriteLine("time out on VerifyData()");
				return false;
			}

			if (s.IndexOf('x') > 0)
			{
				s = s.Remove(0, s.IndexOf('x') + 1);
				long value = 0;
				if (s.Length >= 8)
				{
					string substring = s.Substring(0, 8);
					try
					{
						value = Int64.Parse(substring, System.Globalization.NumberStyles.HexNumber);
					}
					catch (System.Exception)
					{
						Debug.WriteLine("Format error in response to verify read: {0}", substring);
					}
				}
				if (value == Data) result = true;
				else Debug.WriteLine("Error: verify value is incorrect: {0}", s);
			}

			return result;
		}

		private bool SendQueryUserCommand()
		{
			// Sends "N#\n" and returns the WaitReply result.
			List<byte> s = new List<byte>();

			s.Add(Convert.ToByte('N'));
			s.Add(Convert.ToByte('#'));
			s.Add(Convert.ToByte('\n'));

			Stream.Write(s.ToArray(), 0, s.Count);

			//wait reply
			return WaitReply();
		}

		private bool PerformMassErase()
		{
			// Sends "T#\n", reads 3 bytes into a scratch buffer and ignores them, logs a timeout
			// if one occurs, and then returns the WaitReply result.
			List<byte> s = new List<byte>();
			byte[] r = new byte[20];

			s.Add(Convert.ToByte('T'));
			s.Add(Convert.ToByte('#'));
			s.Add(Convert.ToByte('\n'));

			Stream.Write(s.ToArray(), 0, s.Count);
			try
			{
				Stream.Read(r, 0, 3);
			}
			catch (TimeoutException)
			{
				Console.WriteLine("No response from target - device timeout.");
			}


			//wait reply
			return WaitReply();
		}
		
	}
}
