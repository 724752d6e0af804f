// Another version of CommManager's SkipPretreatmentAsync and GetDeviceSerialAsync.
// Left out of the build: CommManager.BipotMeasureAndIo.cs and CommManager.EventsStateAndCellValues.cs hold the built ones.
using CalnoRen.Comm.ExtensionMethods;
using System;
using System.Threading.Tasks;
using CalnoRen;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        public async Task SkipPretreatmentAsync()
        {
            // Skipping is accepted during pretreatment or while OCP is being measured; any other
            // state throws.
            if (State is not DeviceState.Pretreatment and not DeviceState.MeasOCP)
            {
                throw new Exception("not currently in pretreatment");
            }

            await ActiveMeasurement.SkipPretreatmentAsync();
        }

        public async Task<DeviceSerial> GetDeviceSerialAsync()
        {
            return await ClientConnection.GetDeviceSerialAsync();
        }
    }
}
