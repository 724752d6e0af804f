/*
 * Connects to a fixed IPv4 TCP endpoint, given directly or parsed from an address string, and
 * names the device by that endpoint.
 */
using CalnoRen.Devices;
using System;
using System.Net;
using System.Net.Sockets;

namespace CalnoRen.Windows.Devices
{
	public partial class TCPDevice : SocketDevice
	{
		protected IPEndPoint EndPoint;

		internal TCPDevice(string address, int port)
		{
			this.EndPoint = new IPEndPoint(IPAddress.Parse(address), port);
		}

		public TCPDevice(IPEndPoint Endpoint)
		{
			this.EndPoint = Endpoint;
		}

		internal TCPDevice(string address)
		{
			string[] array = address.Split(new char[]
			{
				':'
			});
			int port;
			if (array.Length > 1)
			{
				port = int.Parse(array[1]);
			}
			else
			{
				port = 9999;
			}
			this.EndPoint = new IPEndPoint(IPAddress.Parse(array[0]), port);
		}

		public override Socket OpenSocket()
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(this.EndPoint);
			return socket;
		}

		public override string ToString()
		{
			return this.EndPoint.ToString();
		}

		/// <summary>
		/// The baud rate has no meaning for TCP and is ignored.
		/// </summary>
		public override void Open(int baudrate)
		{
			this.Open();
			this.DeviceProtocol = DeviceProtocol.COMMON;
		}

		public override bool IsWireless
		{
			get
			{
				return false;
			}
		}

		public override bool IsProgramPortOnly
		{
			get
			{
				return false;
			}
		}
	}
}
