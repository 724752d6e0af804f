/*
 * Switches the device's bipotentiostat mode by sending the mode value with the 'W' remote-control
 * command, then records the new mode in Capabilities.
 */
using System;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnection
    {
        #region Configure hardware

        /// <summary>
        /// Sets the EmStat operational mode.
        /// </summary>
        /// <param name="m"></param>
        public async Task SetEmStatBiPotModeAsync(DeviceCapabilities.EnumEmStatBipotMode m)
        {
            // The mode is stored only after this awaited send completes, so if the send throws,
            // EmStatBiPotMode keeps its previous value.
            await RemoteControlAsync('W', (int)m);
            this.Capabilities.EmStatBiPotMode = m;
        }
        #endregion Configure hardware
    }
}
