// Stands in for a network-attached potentiostat: serves a SimulatedPotentiostat on a TCP port of
// 127.0.0.1, so a socket transport (CalnoRen.Windows' TCPDevice) can reach it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Instrument
{
    public sealed class TcpInstrumentServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        public SimulatedPotentiostat Instrument { get; }
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public TcpInstrumentServer(SimulatedPotentiostat instrument, int port = 0)
        {
            Instrument = instrument;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            // The instrument is a machine of its own: it is served on threads of its own, so a busy thread pool
            // of the program that talks to it does not hold its answers back.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (!_cts.IsCancellationRequested)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buf = new byte[4096];
                try
                {
                    while (!_cts.IsCancellationRequested && client.Connected)
                    {
                        while (stream.DataAvailable)
                        {
                            int n = stream.Read(buf, 0, buf.Length);
                            if (n <= 0) return;
                            Instrument.Write(Encoding.ASCII.GetString(buf, 0, n));
                        }
                        string reply = Instrument.Read();
                        if (reply.Length > 0)
                            stream.Write(Encoding.ASCII.GetBytes(reply));
                        else
                            Thread.Sleep(2);
                        if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0) return;
                    }
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listener.Stop();
        }
    }
}
