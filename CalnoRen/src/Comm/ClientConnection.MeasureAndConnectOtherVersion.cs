// Another version of ClientConnection's MeasureAsync() and of its static connect (ConnectAsync(bool, Device, string)).
// Left out of the build: ClientConnection.InstrumentControl.cs and ClientConnection.EventsCreationAndMessages.cs (ClientConnectionAsync) hold the built ones.
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        public async Task<ActiveMeasurement> MeasureAsync()
        {
            return await this.MeasureAsync((Method)null);
        }

        public static async Task<ClientConnection> ConnectAsync(bool autoDetect, Device device, string portName)
        {
            ClientConnection connection = new ClientConnection();

            await connection.InitClientConnectionAsync(autoDetect, device, portName);

            return connection;
        }
    }
}
