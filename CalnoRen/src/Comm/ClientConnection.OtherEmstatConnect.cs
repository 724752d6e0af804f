/*
 * Helpers for a device connection that send single-letter remote-control commands and read back
 * replies. ReadADCVoltageRange-style reads go through ReadDataChunkAsync, which applies the
 * connection's shared timeout. InternalConnectAsync sends a command over either the listening or
 * the non-listening path, then reads the reply to a second command.
 */
using System;
using System.ComponentModel;
using System.Numerics;
using System.Threading.Tasks;

using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
  public partial class ClientConnection : INotifyPropertyChanged
  {
    async Task<byte[]> ADCVoltageRangeAsync(int index)
    {
      await RemoteControlAsync('h', 0, index);
      // Reads 8 characters, which the loop parses as four two-digit hex bytes; for example
      // "0A1B2C3D" gives {10, 27, 44, 61}.
      string retval = await ReadDataChunkAsync('h', 8, null);
      byte[] array = new byte[4];
      for (int i = 0; i < 4; ++i)
        array[i] = (byte) HexToDec(retval.Substring(i * 2, 2));
      return array;
    }

    private async Task<string> InternalConnectAsync(char commandUpperCase, char secondCommand, long param, bool hasData, Buffer data, bool isListening)
    {
      if (isListening)
      {
        if (!await cql(commandUpperCase, param, hasData, data))
          return string.Empty;
      }
      else if (!await cqn(commandUpperCase, param, hasData, data))
      {
        return string.Empty;
      }
      // If the send fails or the reply is empty, the method returns string.Empty; otherwise it
      // drops the reply's first character.
      string str1 = await cqr(secondCommand, param, hasData, data);
      if (str1 == string.Empty)
        return string.Empty;
      return str1.Substring(1);
    }

    async Task<float> GetADCRangeVoltageAsync(int index)
    {
      CalnoRen.Devices.AnalogComponent adcPotential = this.Capabilities.ADCPotential;
      // Converts the awaited raw value to a float voltage through the ADC potential component from
      // Capabilities.
      return adcPotential.FromRaw((int)(await __ned7cca33ce7f10879dbff4c1(index)), true);
    }

    async Task InitializeSettingsAsync()
    {
      cqe().Clear();
      await Device.ClearBufferAsync();
    }

    public async Task ConnectEmstatAsync(char commandUpperCase, long param)
    {
      await RemoteControlAsync(commandUpperCase, param, 0L);
    }

    async Task SetPeripheralEnabledAsync(bool enabled)
    {
      if (enabled)
        await RemoteControlAsync('e', 160L, 15L);
      else
        await RemoteControlAsync('e', 0L, 0L);
    }

    private async Task<string> ReadDataChunkAsync(
      char commandUpperCase,
      int param,
      Buffer buffer)
    {
      return await ReadPacketWithTimeoutAsync(commandUpperCase, param, _timeOutInMilliSeconds, true, buffer);
    }
  }
}
