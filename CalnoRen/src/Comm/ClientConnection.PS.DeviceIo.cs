using System;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnection
    {
        #region Synchronization pin

        /// <summary>
        /// Asynchronous manipulation of the synchronization line.
        /// </summary>
        /// <param name="state">Synchronization line state.</param>
        /// <returns>The state if line D0 is high, otherwise 0.</returns>
        public async Task<uint> SyncLineAsync(byte state)
        {
            // Only state 1 is accepted: it returns 1 when D0 reads high and 0 otherwise. Any other
            // value, including 0, throws NotSupportedException.
            switch (state)
            {
                case 1:
                    {
                        return (await ReadDigitalLineD0Async()) ? state : 0u;
                    }
                default:
                    {
                        throw new NotSupportedException(String.Format(ResourcesT.Exceptions.SyncPinException, nameof(state), state));
                    }
            }
        }
        #endregion Synchronization pin 

    }
}
