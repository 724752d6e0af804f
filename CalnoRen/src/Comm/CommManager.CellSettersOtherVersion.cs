// Another version of CommManager's SetPotentialAsync, SetCurrentAsync and SetBipotOnAndCurrentRangeAsync.
// Left out of the build: CommManager.AsyncCellControlAndRun.cs and CommManager.PollingAndPins.cs hold the built ones.
using System;
using System.Threading;
using System.Threading.Tasks;

using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        public async Task SetPotentialAsync(float potential) => await this.ClientConnection.SetPotentialAsync(potential);

        public async Task SetCurrentAsync(float current) => await ClientConnection.SetCurrentAsync(current);

        public async Task SetBipotOnAndCurrentRangeAsync(CurrentRange currentRange)
        {
            await ClientConnection.SetBiPotOnAndCRAsync(currentRange);
        }
    }
}
