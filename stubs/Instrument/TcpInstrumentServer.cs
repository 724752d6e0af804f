// Stands in for a network-attached potentiostat: serves a SimulatedPotentiostat on a TCP port of
// 127.0.0.1, so a socket transport (021's TCPDevice) can reach it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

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
            _ = AcceptAsync();
        }

        private async Task AcceptAsync()
        {
            while (!_cts.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(_cts.Token); }
                catch (Exception) { return; }
                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buf = new byte[4096];
                while (!_cts.IsCancellationRequested && client.Connected)
                {
                    while (stream.DataAvailable)
                    {
                        int n = await stream.ReadAsync(buf, 0, buf.Length, _cts.Token);
                        if (n <= 0) return;
                        Instrument.Write(Encoding.ASCII.GetString(buf, 0, n));
                    }
                    string reply = Instrument.Read();
                    if (reply.Length > 0)
                        await stream.WriteAsync(Encoding.ASCII.GetBytes(reply), _cts.Token);
                    else
                        await Task.Delay(2);
                    if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0) return;
                }
            }
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listener.Stop();
        }
    }
}
