// Another version of ClientConnection's ReadResponseAsync(char, int, int) and SetDigitalOutputAsync(int).
// Left out of the build: ClientConnection.EventsCreationAndMessages.cs and ClientConnection.InstrumentControl.cs hold the built ones.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        public async Task<string> ReadResponseAsync(char code, int channel, int count)
        {
            // The code is written first and then its reply is read, so the reply is matched to the
            // code just sent.
            await SerialWriteAsync(code.ToString());
            return await ReadResponseStringAsync(code, channel, count, true, null);
        }

        public async Task SetDigitalOutputAsync(int value)
        {
            _digitalOutput = value;
            if (Capabilities.MuxType != MuxType.None)
                await RemoteControlAsync('m', value);
            else
                await SetDigitalOutputAsync(value);
        }
    }
}
