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
    /// <summary>
    /// Class that handles the direct communication with the instrument
    /// </summary>
    public partial class ClientConnectionMS : ClientConnection
    {

        /// <summary>
        /// Reads a file from the instrument
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns> The content of the file.</returns>
        public async Task<DeviceFile> ReadFileAsync(string filename)
        {
            await WriteMessageAsync("r " + filename + "\n");

            // The header reply gets at least 60000 ms, even when the configured timeout is
            // shorter.
            string resultString = await ReadResponseWithTimeoutAsync('f', '\n', Math.Max(this._timeOutInMilliSeconds, 60000), true, null, true);
            if (resultString.StartsWith("?"))//Read file is only possible with enough power
            {
                await Task.Delay(50);
                throw new Exception("Unable to read file: " + resultString + "\r\nReading files requires sufficient battery power. Please charge battery and retry. \nFilename: " + filename);
            }
            DeviceFile file;
            StringBuilder filecontent = new StringBuilder();
            do
            {
                // Each line may take at least 300000 ms (five minutes), because a long file can
                // stall between lines.
                string line = await ReadLineAsync('\n', Math.Max(this._timeOutInMilliSeconds, 300000), true, null);
                // The separator character ends the file. Text before it is the last part of the
                // content, and a reply after it that starts with "?" means the read failed.
                if (line.Contains('\u001C'))
                {
                    string[] result = line.Split('\u001C');
                    filecontent.Append(result[0]);
                    if (result.Length == 2 && result[1].StartsWith("?"))
                    {
                        await Task.Delay(50);
                        throw new Exception("Unable to read file: " + resultString + "\r\nReading files requires sufficient battery power. Please charge battery and retry. \nFilename: " + filename);
                    }
                    file = new DeviceFile(filename, 0);
                    file.Content = filecontent.ToString();
                    return file;
                }
                else
                {
                    filecontent.Append(line + "\n");
                }
            } while (true);
        }

        /// <summary>
        /// Turns the stirrer on or off
        /// </summary>
        /// <param name="on">When True turn stirrer on, when false turns off</param>
        public async Task TurnStirrerOnOffAsync(bool on)
        {
            await this.SetDigitalOutputAsync(on ? 1 : 2, 3);
            // Stirrer changes only after the output call returns; if that call throws, the old
            // value stays.
            this.Stirrer = on;
        }

        /// <summary>
        /// Applies the current BiPot settings with the given level
        /// </summary>
        /// <param name="level">The level</param>
        public async Task SetBiPotLevelAsync(float level)
        {
            // Only the level changes; on/off, mode and current range stay as they are now.
            await this.ApplyBiPotSettingsAsync(this.IsBipotOn, this.BiPotMode, this.BiPotCurrentRange, level);
        }

        #region Multiplexer settings
        #endregion

        #region MethodSCRIPT commands
        /// <summary>
        /// Sends the flags and sequence number to the instrument and verifies the reply
        /// </summary>
        /// <param name="flags">Flags</param>
        /// <param name="sequence">Sequence number</param>
        /// <param name="timeoutInMilliseconds">Timeout in millisec, -1 uses the default timeout</param>
        public async Task SendSequenceCommandAsync(byte flags, uint sequence, long timeoutInMilliseconds = -1)
        {
            // Two hex digits of flags and eight of sequence; for example flags 5 and sequence 42
            // give "050000002A\n".
            string cmd = flags.ToString("X2") + sequence.ToString("X8") + "\n";
            await this.WriteMessageAsync(cmd);

            string resultString;
            if (timeoutInMilliseconds == -1)
                resultString = await ReadLineAsync('\n', this._timeOutInMilliSeconds, true, null);
            else
                resultString = await ReadLineAsync('\n', timeoutInMilliseconds, true, null);

            // Only an empty line is accepted as the reply; any other text raises an IOException.
            if (resultString != "")
                throw new IOException("Received unexpected response: " + resultString);
        }

#endregion MethodSCRIPT commands
    }
}
