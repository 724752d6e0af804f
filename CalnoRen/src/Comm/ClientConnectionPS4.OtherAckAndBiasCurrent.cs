/*
 * Helpers of the PS4 client that wrap channel reads and writes and consume incoming data from a
 * connection buffer. ParsePlatform104Calls peeks at the first character and handles one item: a
 * complete 'P' line becomes a Status event once the device type is known, several marker
 * characters flush the whole buffer, and 'Q' is counted. Setting the bias current records the
 * value, writes its raw form and then notifies listeners.
 */
using System;
using System.Threading.Tasks;

namespace CalnoRen.Comm;

/// <summary>
/// Defines the PS4 protocol client communication class.
/// </summary>
public partial class ClientConnectionPS4 : ClientConnection
{
    private async Task<string> ReceiveACK(Buffer buffer)
    {
        string response = await ReceiveAsync('P', '\n', 10000L, true, buffer, true);
        return response;
    }

    private async Task SetBiasCurrentWriteAsync(double current)
    {
        // Stored before the write, so the field holds the requested value even if the write fails.
        _lastCurrentSet = (float)current;
        uint output = (uint)Capabilities.DACCurrent.ToRaw((float)current, true);
        await WriteADChannelAsync(CommandCode.ChannelWE1, output);
        // Raised only after the channel write has completed.
        OnPotentialOrCurrentChanged(EventArgs.Empty);
    }


    private async Task<uint> ReadChannelCalAsync()
    {
        return await ReadADChannelAsync(CommandCode.ChannelWE21);
    }

    private async Task<double> ReadHWIACurrentAsync()
    {
        float current = await ReadADChannelCurrentAsync(Capabilities.ChannelWE2);
        return current;
    }

    private async Task<bool> ParsePlatform104Calls(Buffer buffer)
    {
        if (buffer == null)
        {
            buffer = GetNewConnBuffer();
        }

        int chars = await buffer.PeekAsync();

        switch (chars)
        {
            // Nothing to peek, so false tells the caller no item was handled.
            case -1: return false;
            case 0: await buffer.PopAsync(1); break;
            case 'P':
                /////////////////////////////////////////////
                ////Received a Status packet from instrument 
                /////////////////////////////////////////////

                var index = buffer.ToString().IndexOf('\n') + 1;
                // IndexOf returns -1 without a newline, making index 0; the partial packet stays
                // buffered while more data is read.
                if (index <= 0)
                {
                    await buffer.FillBufferAsync();
                    return false;
                }

                if (DeviceType != default(DeviceType))
                {
                    string msg = await buffer.PopAsync(index);
                    // Substring(1) drops the leading 'P'; the popped text still ends with the
                    // newline.
                    Status s1 = CreateStatusFromPicoMessage(msg.Substring(1));

                    await HandleMessageReceived(new StatusEventArgs(s1));
                }
                else
                {
                    // Still popped while the device type is unset, so the packet cannot block
                    // later parsing.
                    string msg = await buffer.PopAsync(index);
                }
                break;

            case '!':
            case '#':
            case '?':
            case 'X':
            case 'h':
                // Discards everything buffered, not just this line.
                await buffer.PopAsync(buffer.CharsInBuffer);
                return true;

            case 'Q':
                await buffer.PopAsync(1);
                _qcount++;
                return true;
            case 's':
                await buffer.PopAsync(1);
                return true;
            default://All other responses
                // Unrecognised characters are dropped one at a time.
                await buffer.PopAsync(1);
                return true;
        }
        return true;
    }

    private async Task SendSettingAsync(uint value)
    {
        await WriteADChannelAsync(CommandCode.ChannelWE17, value);
    }

}
