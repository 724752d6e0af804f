/*
 * Emulates an instrument at the far end of a text link. SimReceive appends incoming characters to
 * instream, and RespondResponse consumes them according to the current SimMode, writing replies to
 * toclient. In Command mode each character is a one-letter command: 'c' switches to Constant mode,
 * where the next five characters form one ParseCommand call, and 'L' switches to Method mode,
 * where a method string is read, its checksum echoed and a SimMeasurement started. GetResponse is
 * polled separately; it adds a keepalive reading while idle and drains outbuffer under a lock.
 * ProductType changes only the reply texts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.IO;

using CalnoRen.Comm;
using System.Runtime.CompilerServices;

namespace CalnoRen.Devices.Simulated
{
	public class Simulator
	{
		/// <summary>
		/// Received characters not yet consumed; it starts null, which string concatenation in
		/// SimReceive treats as empty.
		/// </summary>
		string instream;
		public StringBuilder outbuffer;
		/// <summary>
		/// Writer that every reply goes to; GetResponse flushes it before reading outbuffer.
		/// </summary>
		TextWriter toclient;
		/// <summary>
		/// Selects which reply texts the 'C' subcommands, the 't' query and keepalive send.
		/// </summary>
		public enumDeviceType ProductType;

		SimMeasurement measurementSim;

		enum SimMode
		{
			Command = 1,
			Constant = 2,
			MethodMeasurement = 3,
			NotConnected = 4,
			Method = 5
		}

		/// <summary>
		/// Decides how RespondResponse reads instream: single-letter commands, a five-character
		/// constant, or a method string.
		/// </summary>
		SimMode mode;

		//sim data
		public float Potential;
		public float BiPotPotential;
		public int CurrentRange;
		public int Mode;
		public bool FastMode;
		public int BiPotCurrentRange;
		public int ExternalOutput;

		#region LCD simulation

		string methodstring;

		public delegate void LCDChangeEvent(object sender, LCDChangeEventArgs args);
		public class LCDChangeEventArgs
		{
			public readonly string[] line;
		}
		public event LCDChangeEvent LCDChanged;

		#endregion

		#region commands

		/// <summary>
		/// Handles one constant sent after 'c': a command letter plus two bytes taken from hex
		/// pairs. For 'C', par1 is a letter naming a query. The 'C' and 't' checks run separately,
		/// while 'h' and 'R' are checked as a pair, and a ProductType without a case writes
		/// nothing.
		/// </summary>
		void ParseCommand(char command, int par1, int par2)
		{
			switch (command)
			{
				case 'C':
					if (par1 == (int)'C')
					{
						switch (ProductType)
						{
							case enumDeviceType.Unknown:
								break;
							case enumDeviceType.CalnoRen:
								toclient.Write("OK\r\n");
								break;
							case enumDeviceType.EmStat1:
							case enumDeviceType.EmStat2:
							case enumDeviceType.EmStat2BP:
							case enumDeviceType.EmStat3:
							case enumDeviceType.EmStat3P:
							case enumDeviceType.EmStat3BP:
								toclient.Write("OK\r\n\x11");
								break;
						}
					}
					if (par1 == (int)'t')
					{
						switch (ProductType)
						{
							case enumDeviceType.Unknown:
								break;
							case enumDeviceType.CalnoRen:
								toclient.Write("tm, con: 0\r\n");
								break;
							case enumDeviceType.EmStat1:
							case enumDeviceType.EmStat2:
							case enumDeviceType.EmStat2BP:
							case enumDeviceType.EmStat3:
							case enumDeviceType.EmStat3P:
							case enumDeviceType.EmStat3BP:
								toclient.Write("<password>");
								break;
						}
					}
					if (par1 == (int)'h')
					{
						toclient.Write("HTTP/1.1 200 OK\r\n\0\0\r\n");
					}
					else if (par1 == (int)'R')
					{
						switch (ProductType)
						{
							case enumDeviceType.Unknown:
								break;
							case enumDeviceType.CalnoRen:
								toclient.Write("ROM Ok; M 2.10\0\0\r\n");
								break;
							case enumDeviceType.EmStat1:
							case enumDeviceType.EmStat2:
							case enumDeviceType.EmStat2BP:
							case enumDeviceType.EmStat3:
							case enumDeviceType.EmStat3P:
							case enumDeviceType.EmStat3BP:
								toclient.Write("");
								break;
						}
					}
					break;
				case 'D':
					// par1 is the low byte and par2 the high byte, scaled by 1/1000 and offset by
					// 2.048; for example "D0008" gives 0 + 8*256 = 2048, so Potential is 0, and a
					// value of 0 gives -2.048.
					Potential = (par1 + par2 * 256) / 1000f - 2.048f;
					break;
				case 'G':
					CurrentRange = par2;
					// par1 holds the mode and par2 the current range.
					Mode = par1;
					break;
				case 'W':
					BiPotCurrentRange = par1;
					break;
				case 'd':
					// Uses the same 16-bit value with the sign reversed: 2048 gives 0, and 0 gives
					// +2.048.
					BiPotPotential = -(par1 + par2 * 256) / 1000f + 2.048f;
					break;
				case 'v':
					ExternalOutput = par1;
					break;
				case 'a':
					toclient.Write("\r\n");
					break;
			}
		}

		long hEx(string hexval)
		{
			return ClientConnection.HexToDec(hexval);
		}

		void ReceiveCmpMethod()
		{
			// Builds the measurement from the last method string; it writes its output straight to
			// toclient.
			measurementSim = SimMeasurement.CreateMethodFromString(methodstring, this.toclient);
			this.measurementSim.OnFinish += new SimMeasurement.MeasurementFinishedEventHandler(measurementSim_OnFinish);
		}
		/// <summary>
		/// Runs when the measurement finishes: it releases the measurement and returns to
		/// single-letter command parsing.
		/// </summary>
		void measurementSim_OnFinish()
		{
			this.measurementSim.Dispose();
			mode = SimMode.Command;

		}
		#endregion


		/// <summary>
		/// Input may arrive in pieces; anything a mode cannot use yet stays in instream for the
		/// next call.
		/// </summary>
		internal void SimReceive(string data)
		{
			instream += data;
			RespondResponse();
		}
		internal void RespondResponse()
		{
			// After 'I', nothing more is parsed while the mode stays NotConnected.
			if (mode == SimMode.NotConnected) return;
			while (instream.Length > 0)
			{
				if (mode == SimMode.Constant)
				{
					// Waits for all five characters; for example "G0103" becomes ParseCommand('G',
					// 1, 3). Only one constant is read per 'c'.
					if (instream.Length < 5) break;

					ParseCommand(instream[0], (int)hEx(instream.Substring(1, 2)), (int)hEx(instream.Substring(3, 2)));
					instream = instream.Substring(5);

					mode = SimMode.Command;
				}
				else if (mode == SimMode.Method)
				{
					// Waits until a line end arrives or more than 132 characters are pending.
					if (instream.Length <= 132 && !instream.Contains("\r\n")) break;

					if (instream.Contains("\r\n")) {
						// With a line end present, the method ends at the first '*'; otherwise
						// exactly 132 characters are taken.
						methodstring = instream.Substring(0, instream.IndexOf('*'));
					}
					else {
						methodstring = instream.Substring(0, 132);
					}
					// Also drops the single character that follows the method string.
					instream = instream.Substring(methodstring.Length + 1);

					var ms = EncodedMethod.FromString(methodstring);
					// Acknowledges with the method's checksum as two hex digits.
					toclient.Write("\r\n\xAC" + ClientConnection.DecToHex(ms.checksum(), 2));

					mode = SimMode.MethodMeasurement;

					this.ReceiveCmpMethod();
				}
				else
				{
					char nextByte = instream[0];
					switch (nextByte)
					{
						case 't': //query instrument, Calnoren 1
							switch (this.ProductType)
							{
								case enumDeviceType.Unknown:
									break;
								case enumDeviceType.CalnoRen:
									toclient.Write(string.Format("ONm{0}", 48));
									break;
								case enumDeviceType.EmStat1:
									toclient.Write(string.Format("ONm{0}", 27));
									break;
								case enumDeviceType.EmStat2:
									toclient.Write(string.Format("ONm{0}", 67));
									break;
								case enumDeviceType.CalnoRen3:
									toclient.Write(string.Format("ONm{0}", 14));
									break;
								case enumDeviceType.EmStat2BP:
									toclient.Write(string.Format("ONm{0}", 67));
									break;
								case enumDeviceType.EmStat3:
									toclient.Write(string.Format("ONm{0}", 67));
									break;
								case enumDeviceType.EmStat3P:
									toclient.Write(string.Format("ONm{0}", 67));
									break;
								case enumDeviceType.EmStat3BP:
									toclient.Write(string.Format("ONm{0}", 67));
									break;
							}

							instream = instream.Substring(1);
							break;
						case 'I': //send device info
							toclient.Write("\r\n");
							instream = instream.Substring(1);

							mode = SimMode.NotConnected;
							// Returns at once, leaving any later input unparsed while the mode is
							// NotConnected.
							return;
						// 'j' and 'J' return without reading further input; the rest waits for the
						// next SimReceive.
						case 'j': //stop fast
							toclient.Write("\x8E\r\n");
							instream = instream.Substring(1);
							FastMode = false;
							return;
						case 'J': //start fast
							toclient.Write("\xAE\r\n");
							instream = instream.Substring(1);
							FastMode = true;
							return;
						case 'c': //set constant
							toclient.Write("\x87\r\n");
							instream = instream.Substring(1);

							mode = SimMode.Constant;
							break;
						case 'L': //compile method
							toclient.Write("\xA0\r\n");
							methodstring = "";

							mode = SimMode.Method;

							instream = instream.Substring(1);
							break;
						case 'M': //measure now
							toclient.Write("\x91\r\n");

							// Starts a measurement from the stored methodstring without changing
							// mode.
							this.ReceiveCmpMethod();

							instream = instream.Substring(1);
							break;
						case 'Z': //abort
							// Only a measurement started through 'L' puts the simulator in
							// MethodMeasurement mode, so only that one can be aborted here.
							if (mode == SimMode.MethodMeasurement)
								measurementSim.Abort();

							instream = instream.Substring(1);
							break;
						default:
							// Any other character gets the same two-character reply and is
							// dropped, one at a time.
							toclient.Write("2\x1B");
							instream = instream.Remove(0, 1);
							break;
					}
				}
			}
		}

		#region timing
		/// <summary>
		/// UtcNow ticks of the last keepalive.
		/// </summary>
		long lasttime;
		/// <summary>
		/// Now ticks of the last GetResponse call that passed the ticklimit check.
		/// </summary>
		long lastloop;
		long ticklimit;
		internal string GetResponse()
		{
			// Calls within ticklimit ticks of the previous drain return nothing and leave output
			// buffered.
			if (DateTime.Now.Ticks - lastloop < ticklimit)
				return "";
			if (mode == SimMode.Command)
				keepalive();

			string ret = string.Empty;

			// Flushing first pushes out any writes still held by toclient before the snapshot is
			// taken.
			toclient.Flush();

			lock (outbuffer)
			{
				try
				{
					ret = outbuffer.ToString();
				}
				catch (ArgumentOutOfRangeException)
				{
					ret = "";
				}
				// Removes only the characters that were returned, under the same lock, so text
				// appended later by another holder of the lock is kept for the next call.
				outbuffer.Remove(0, ret.Length);
			}

			lastloop = DateTime.Now.Ticks;

			return ret;
		}

		void keepalive()
		{
			if (mode == SimMode.NotConnected) return;
			// 10,000,000 ticks of 100 ns each make one second, so at most one keepalive is sent
			// per second.
			if (mode == SimMode.Command && DateTime.UtcNow.Ticks - lasttime > 10000000) //1 second
			{
				lasttime = DateTime.UtcNow.Ticks;
				if (ProductType == enumDeviceType.CalnoRen)
				{
					toclient.Write("DC:");
				}
				if (!FastMode)
				{
					// Next(99) yields 0 to 98, sent as a single character; in fast mode no value
					// is sent, which leaves only the CalnoRen prefix.
					Random rd = new Random();
					int c = rd.Next(99);
					toclient.Write(( (char) c).ToString());//send dummy current
				}
			}
		}
		#endregion

		#region buttons
		public void PressLeft() { }
		public void PressRight() { }
		public void PressUp() { }
		public void PressDown() { }
		public void PressEsc() { }
		public void PressEnter() { }
		public void PressPower() { }
		#endregion


		/// <summary>
		/// Starts in Command mode; the other sim values keep their defaults until commands set
		/// them.
		/// </summary>
		public Simulator()
        {
			mode = SimMode.Command;
		}
	}
}
