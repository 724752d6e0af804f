using System;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnection
    {
        #region Reading responses


        /// <summary>
        /// Receives a certain number of bytes (given by bufsize) with '\n' and returns text.
        /// </summary>
        /// <param name="command">Ascii command to request info.</param>
        /// <param name="bufsize">Expected size of incoming bytes.</param>
        /// <returns></returns>
        protected async Task<string> ReadResponseAsync(char command, int bufsize)
        {
            // This always uses the default timeout; a different limit needs a direct call to
            // ReadPacketWithTimeoutAsync.
            return await ReadPacketWithTimeoutAsync(command, bufsize, _timeOutInMilliSeconds, true, null);
        }
        #endregion Reading responses
    }
}
