// Another version of CommManager's GetStateAsync.
// Left out of the build: CommManager.EventsStateAndCellValues.cs holds the built one.
using System;
using System.Linq;
using System.Threading.Tasks;

using CalnoRen.AuxInput;
using CalnoRen.BackgroundSubtraction;
using CalnoRen.Comm.ES;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Params;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using CalnoRen.Windows;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        /// <summary>
        /// Asynchronously gets the state of the device.
        /// </summary>
        public async Task<CommManager.DeviceState> GetStateAsync()
        {
            // Completes synchronously; it returns the cached State without querying the device.
            return State;
        }
    }
}
