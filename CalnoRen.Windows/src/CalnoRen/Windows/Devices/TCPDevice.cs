/*
 * Connects a socket device to a fixed IPv4 address and port over TCP. The endpoint comes from a
 * constructor, and OpenSocket connects synchronously each time the base class opens.
 */
using CalnoRen.Devices;
using System;
using System.Net;
using System.Net.Sockets;


namespace CalnoRen.Windows.Devices
{
    public class TCPDevice : SocketDevice
    {
        protected IPEndPoint EndPoint;

        internal TCPDevice(string ip, int port)
        {
            EndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
        }

        public TCPDevice(IPEndPoint Endpoint)
        {
            this.EndPoint = Endpoint;
        }
        internal TCPDevice(string ip_port)
        {
            string[] ip_portSplit = ip_port.Split(':');
            int Port;
            if (ip_portSplit.Length > 1)
            {
                Port = int.Parse(ip_portSplit[1]);
            } 
            else
            {
                Port = 9999;
            }
            EndPoint = new IPEndPoint(IPAddress.Parse(ip_portSplit[0]), Port);
        }

        public override Socket OpenSocket()
        {
            // Connect blocks until the connection succeeds or throws, so OpenSocketAsync runs it
            // on the thread pool.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(EndPoint);
            return socket;
        }
        public override string ToString()
        {
            return EndPoint.ToString();
        }
        /// <summary>
        /// The baud rate has no meaning for TCP and is ignored.
        /// </summary>
        public override void Open(int baudrate)
        {
            Open();
            DeviceProtocol = DeviceProtocol.SPSTH;
        }
        public override bool IsWireless
        {
            get { return false; }
        }
        public override bool IsProgramPortOnly
        {
            get { return false; }
        }
    }
}
