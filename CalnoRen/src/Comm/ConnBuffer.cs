using System;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Buffer backed by a Device object.
    /// </summary>
    public class ConnBuffer : Buffer
    {
        private Devices.Device device;

        /// <summary>
        /// Starts empty rather than null, so code that uses it needs no null check.
        /// </summary>
        internal string pendingText = string.Empty;

        /// <summary>
        /// Creates new ConnBuffer object
        /// </summary>
        public ConnBuffer(Devices.Device d)
        {
            this.device = d;
        }

        /// <summary>
        /// Add data to the buffer.
        /// </summary>
        public override void FillBuffer()
        {
            // Each call reads from the device once and appends the result after whatever is
            // already buffered, so earlier unread data is kept.
            TextBuilder.Append(device.Read());
        }

        /// <summary>
        /// Add data asynchronously to the buffer.
        /// </summary>
        public override async Task FillBufferAsync()
        {
            // The append happens only after the read completes, so callers must await this before
            // parsing the buffer.
            TextBuilder.Append(await device.ReadAsync());
        }
    }
}
