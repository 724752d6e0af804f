// Another version of ClientConnectionMS's OnTechniqueChangedAsync and ReadMuxInfoAsync.
// Left out of the build: ClientConnectionMS.cs and ClientConnectionMS.ScriptsMuxAndDigitalLines.cs hold the built ones.
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;
using System.Threading;
using System.Runtime.CompilerServices;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        private async Task OnTechniqueChangedAsync(MethodScriptDeviceCapabilities.DeviceCapabilityCode technique)
        {
            // Cell state is updated before the handlers run, so subscribers see the new state.
            this.UpdateCellStateFromTechnique(technique);

            if (techniqueChangedAsync != null)
                await techniqueChangedAsync.InvokeAsync(this, technique);
        }

        /// <summary>
        /// Reads the multiplexer information from the instrument
        /// </summary>
        public async Task ReadMuxInfoAsync()
        {
            await this.ReadMuxInfoInternalAsync();
        }
    }
}
