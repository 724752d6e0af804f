// Another version (an async one) of CommManager's Dispose.
// Left out of the build: CommManager.EventsStateAndCellValues.cs holds the built Dispose.
using CalnoRen.Techniques;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        /// <summary>Disposes the device and releases its semaphore on the connection, so it can be used by another CommManager</summary>
        public async void Dispose()
        {
            // Holds the connection semaphore so teardown cannot overlap a timer tick using the
            // same connection.
            await ClientConnection.Semaphore.WaitAsync();
            try
            {
                // The cell is switched off only when idle, and any failure while doing so is
                // ignored so disposal still goes on.
                if (State == CommManager.DeviceState.Idle)
                {
                    try
                    {
                        if (IsBipotOn)
                            SetBipotOff();
                        CellOn = false;
                    }
                    catch { }
                }
                if (gdg != null)
                {
                    gdg.Dispose();
                    gdg = null;
                }
            }
            finally
            {
                ClientConnection.Semaphore.Release();
            }
        }
    }
}
