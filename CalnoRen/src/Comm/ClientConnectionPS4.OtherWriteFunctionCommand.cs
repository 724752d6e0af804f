/*
 * Sends a write-function command and waits for its 'E' response.
 */
using System;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4 : CalnoRen.Comm.ClientConnection
    {
        private async Task SendWriteFunctionAndReadResultLineAsync(byte function, ushort loc)
        {
            // W, then function as two hex digits and loc as six: 0x1A and 0x200 give W1A000200.
            string inputLine = String.Concat("W", function.ToString("X2"), loc.ToString("X6"));
            await SendCommandAsync(inputLine);
            await ReadResponseAsync('E', 0, null);
        }
    }
}
