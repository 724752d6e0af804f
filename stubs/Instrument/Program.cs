// Stand-in start for the simulated potentiostat: serves it on 127.0.0.1 (port from the first
// argument, 4000 by default) until the process is stopped.
using System;

namespace Instrument
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4000;
            using var server = new TcpInstrumentServer(new SimulatedPotentiostat(), port);
            Console.WriteLine("Simulated potentiostat on 127.0.0.1:" + server.Port);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
