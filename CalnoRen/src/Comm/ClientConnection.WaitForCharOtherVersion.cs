// Another version (an async one) of ClientConnection's WaitForChar.
// Left out of the build: ClientConnection.EventsCreationAndMessages.cs holds the built WaitForChar with the same parameters.
using Newtonsoft.Json.Linq;
using CalnoRen;
using CalnoRen.Core.Simplified.Data;
using CalnoRen.Data;
using CalnoRen.DataFileStream;
using CalnoRen.DataStructures;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Waits for character.
        /// </summary>
        /// <param name="terminator">The terminator.</param>
        /// <param name="TimeOut">The timeout.</param>
        /// <param name="throwException">if true, a timeout error is reported</param>
        /// <param name="buffer">The buffer to read from, the output buffer when null.</param>
        /// <returns>if the terminating char was found, will return true, false if the timout was exceeded</returns>
        private async Task<bool> WaitForChar(char terminator, long TimeOut, bool throwException, Buffer buffer = null)
        {
            if (buffer == null)
            {
                buffer = GetOutputBuffer();
            }
            this._stopwatch.Restart();

            do
            {
                int nextchar = await buffer.PeekAsync();

                if (nextchar == terminator)
                {
                    return true;
                }
                else if (nextchar != -1 && nextchar != terminator)
                {
                    // Chars ahead of the terminator are handed to debug-message handling, not
                    // thrown away as in GetStringWithTimeout.
                    await this.ProcessNextDebugMsgAsync(buffer); //the next received char is part of a different communication
                }
            }
            while ((this._stopwatch.ElapsedMilliseconds) < TimeOut);

            if (throwException)
            {
                Exception timeoutEx = new TimeoutException("Timeout gevangen bij wachten op " + terminator.ToString());
                OnCommError(timeoutEx);
            }
            return false;
        }
    }
}
