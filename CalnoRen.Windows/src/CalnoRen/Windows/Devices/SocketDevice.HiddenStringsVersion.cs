/*
 * Wraps a socket opened by a subclass as a device that sends and receives ASCII text. Open or
 * OpenAsync creates the socket once and sets a 1 ms receive timeout. Reads return only bytes
 * already waiting, so an empty string means no data rather than end of stream. A closed flag, set
 * by Close, lets async reads and writes that fail during shutdown finish quietly instead of
 * throwing.
 */
using CalnoRen.Devices;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CalnoRen.Windows.Devices
{
	public abstract partial class SocketDevice : Device
	{
		private Socket _socket;

		public abstract Socket OpenSocket();

		private byte[] _buffer = new byte[(int)Math.Pow(2.0, 20.0)];

		protected SocketDevice()
		{
		}

		/// <summary>
		/// Takes exactly the bytes the socket reports as available and decodes them as ASCII; a
		/// short receive is treated as an error.
		/// </summary>
		public override string Read()
		{
			int num = this._socket.Available;
			if (num == 0)
			{
				return string.Empty;
			}
			byte[] array = new byte[num];
			if (this._socket.Receive(array, array.Length, SocketFlags.Partial) != array.Length)
			{
				throw new Exception(global::StringResolver.LookupString(-1962102693));
			}
			return Encoding.ASCII.GetString(array);
		}

		public override Task<string> ReadAsync()
		{
			return Task<string>.Run(() => ReadPollAsync());
		}

		/// <summary>
		/// Polls every 5 ms for up to about 20 ms; if nothing arrives in that time, returns an
		/// empty string.
		/// </summary>
		private async Task<string> ReadPollAsync()
		{
			string empty;
			try
			{
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				int num = this._socket.Available;
				while (num == 0)
				{
					await Task.Delay(5);
					num = this._socket.Available;
					if (num == 0)
					{
						if (stopwatch.ElapsedMilliseconds >= 20)
						{
							break;
						}
					}
				}
				stopwatch.Stop();
				// Available is read again here, so bytes arriving after the loop ends are included
				// too.
				byte[] array = new byte[this._socket.Available];
				if (array.Length != 0)
				{
					if (this._socket.Receive(array, array.Length, SocketFlags.Partial) != array.Length)
					{
						throw new Exception(global::StringResolver.LookupString(-1962102693));
					}
					empty = Encoding.ASCII.GetString(array);
				}
				else
				{
					empty = string.Empty;
				}
			}
			catch (Exception ex)
			{
				// After Close the socket is gone, so failures then are expected and turned into an
				// empty result.
				if (!this._isClosed)
				{
					throw ex;
				}
				empty = string.Empty;
			}
			return empty;
		}

		public override void Write(string s)
		{
			this._socket.Send(Encoding.ASCII.GetBytes(s));
		}

		public override Task WriteAsync(string s)
		{
			return Task.Run(delegate ()
			{
				try
				{
					this.Write(s);
				}
				catch (Exception ex)
				{
					if (!this._isClosed)
					{
						throw ex;
					}
				}
			});
		}

		public override void Open()
		{
			if (this._socket != null)
			{
				return;
			}
			this._socket = this.OpenSocket();
			if (this._socket == null)
			{
				return;
			}
			this._socket.ReceiveTimeout = 1;
			this._socket.ReceiveBufferSize = Device.BufferSize;
			this.DeviceProtocol = DeviceProtocol.COMMON;
		}

		public override async Task OpenAsync()
		{
			if (this._socket != null)
			{
				return;
			}

			this._socket = await OpenSocketAsync();
			if (this._socket == null)
			{
				return;
			}
			// Reset here so that failures on the new socket are thrown again.
			this._isClosed = false;
			this._socket.ReceiveTimeout = 1;
			this._socket.ReceiveBufferSize = Device.BufferSize;
			this.DeviceProtocol = DeviceProtocol.COMMON;
		}

		public override void Close()
		{
			this._isClosed = true;
			try
			{
				if (this._socket != null)
				{
					this._socket.Close();
				}
				this._socket = null;
			}
			catch (Exception)
			{
			}
		}

		public override bool SupportsDownloading
		{
			get
			{
				return false;
			}
		}
	}
}
