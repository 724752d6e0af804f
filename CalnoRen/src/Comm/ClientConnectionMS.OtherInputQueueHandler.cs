/*
 * Dispatches incoming MethodScript device messages by their leading byte, and lists files stored
 * on the device. HandleInputQueueMessageMS peeks one byte from a queue buffer and reads the rest
 * of that reply line. It then turns the reply into a capability update, a status event, a
 * halt-state change, end-of-measurement or end-of-script handling, or an exception for an '!'
 * error line. Its bool result is true only for 'L', '+' and non-empty 'P' replies.
 * GetDeviceFilesAsync sends a 't' listing command, then reads one line per file until an empty
 * line and builds a DeviceFile from each.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Displays;
using CalnoRen.Plottables;

using System.Collections.Generic;
namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        private async Task<bool> HandleInputQueueMessageMS(Buffer queueMsg)
        {

            // A null buffer is replaced with a fresh one from CreateBuffer, so the peek below
            // always has a buffer to read.
            if (queueMsg == null)
            {
                queueMsg = this.CreateBuffer();
            }
            int bytesInQueue = await queueMsg.PeekAsync();
            // A peek result of -1 skips the dispatch entirely and yields false.
            if (bytesInQueue != -1)
            {

                int commandString;
                commandString = bytesInQueue;
                switch (commandString)
                {
                    case 0x4D: //M
                        string bytes_ma_range;

                        // The capability reply gets a fixed 10000 ms timeout instead of the
                        // connection's own timeout.
                        bytes_ma_range = await this.ReadResponseWithTimeoutAsync('M', '\n', 10000, true, queueMsg, true);
                        if (!string.IsNullOrEmpty(bytes_ma_range))
                        {
                            MethodScriptDeviceCapabilities.DeviceCapabilityCode currentRangeCapabilities2;
                            // The reply text is parsed as hexadecimal, so a reply of "1A" becomes
                            // code 26; a reply that is not hex makes Int32.Parse throw.
                            currentRangeCapabilities2 = (MethodScriptDeviceCapabilities.DeviceCapabilityCode)Int32.Parse(bytes_ma_range, System.Globalization.NumberStyles.HexNumber);
                            await this.UpdateCapabilitiesAsync(currentRangeCapabilities2);

                        }
                        return false;
                    case 0x4C:
                        string L_response;
                        L_response = await this.ReadResponseWithTimeoutAsync('L', '\n', this._timeOutInMilliSeconds, true, queueMsg, true);
                        // An 'L' reply resets the capabilities to Unknown and, unlike 'M', reports
                        // true.
                        await this.UpdateCapabilitiesAsync(MethodScriptDeviceCapabilities.DeviceCapabilityCode.Unknown);
                        return true;
                    case 0x2B:
                        string startSequenceResponse;
                        startSequenceResponse = await this.ReadResponseWithTimeoutAsync('+', '\n', this._timeOutInMilliSeconds, true, queueMsg, true);
                        return true;
                    case 0x50:
                        string type;
                        type = await this.ReadStatusPackageAsync(queueMsg);
                        // An empty status package raises no event and reports false.
                        if (!string.IsNullOrEmpty(type))
                        {
                            Status status;
                            status = this.ParseStatus(type);
                            await this.RaiseReceiveStatusAsync(new StatusEventArgs(status));
                            return true;
                        }
                        return false;
                    case 0x2A:
                        string bytes_star_f;
                        bytes_star_f = await this.ReadResponseWithTimeoutAsync('*', '\n', this._timeOutInMilliSeconds, true, queueMsg, true);
                        // The pretreatment phase is cleared before the measurement-ended handler
                        // runs.
                        this.PretreatmentPhase = Status.EnumPretreatmentPhase.None;
                        await this.HandleMeasurementEndedAsync();
                        return false;

                    case 0x5A:
                        string bytes_s;
                        bytes_s = await this.ReadResponseWithTimeoutAsync('Z', '\n', this._timeOutInMilliSeconds, true, queueMsg, true);
                        await this.HandleScriptEndedAsync();
                        return false;
                    case 0x48:
                    case 0x68:
                        string HControlChar;
                        HControlChar = await this.ReadResponseWithTimeoutAsync((char)bytesInQueue, '\n', this._timeOutInMilliSeconds, true, queueMsg, true);
                        // Lowercase 'h' (0x68) marks the device halted, while uppercase 'H' (0x48)
                        // marks it running, the same as 'Y' below.
                        this.SetHalted(bytesInQueue == 0x68);
                        return false;
                    case 0x59:
                        string bytes_running;
                        bytes_running = await this.ReadResponseWithTimeoutAsync('Y', '\n', this._timeOutInMilliSeconds, true, queueMsg, true);
                        this.SetHalted(false);
                        return false;
                    case 0x54:
                        string batteryLifeString;
                        // The battery reply is read only to consume it from the queue; its text is
                        // not used.
                        batteryLifeString = await this.ReadResponseWithTimeoutAsync('T', '\n', this._timeOutInMilliSeconds, true, queueMsg, true);
                        return false;
                    case 0x21:
                        // The short delay comes before reading the error line, whose text is then
                        // placed in the exception message.
                        await Task.Delay(55);
                        string Results = await this.ReadResponseWithTimeoutAsync('!', '\n', this._timeOutInMilliSeconds, true, queueMsg, true);
                        throw new Exception("MethodScriptDevice did output an error: " + Results);

                }
            }
            return false;
        }

        protected async Task<List<DeviceFile>> GetDeviceFilesAsync(string directoryPath)
        {
            string ecy;
            List<DeviceFile> fileList;
            fileList = new List<DeviceFile>();
            string directory;
            await SendCommandAsync("t" + directoryPath + "");
            // (char)102 is 'f', so the first reply is read up to that character, with a timeout of
            // at least 60 s.
            ecy = await GetStringTillMatchAsync((char)102, '\n', Math.Max(this._timeOutInMilliSeconds, 60000), true, null, true);

            if (ecy.StartsWith("unknown command"))
            {
                await Task.Delay(50);
                throw new Exception("An MethodScript command '" + ecy + "' send for the file system." + directoryPath);
            }
            else
            {

                while (true)
                {
                    // Each listing line ends at '\n' ((char)10), with at least 300 s allowed per
                    // line; an empty result ends the listing.
                    ecy = await GetStringTillMatchAsync((char)10, Math.Max(this._timeOutInMilliSeconds, 300000), true, null);
                    if (!string.IsNullOrEmpty(ecy))
                    {
                        var file = ecy.Split(';').Last(); //Last listing is split by semicolon - only get last part

                        // For the line "12;data/run1.csv", file is "data/run1.csv" and directory
                        // is "data"; a path with no slash, or with its only slash at index 0,
                        // gives an empty directory.
                        directory = (file.LastIndexOf('/') > 0) ? file.Substring(0, file.LastIndexOf('/')) : string.Empty; // Everything before the last slash is the directory
                        // The path inside the whole line is replaced by its name part, so the
                        // example becomes "12;run1.csv"; a path without any slash leaves the line
                        // unchanged.
                        var newFileName = ecy.Replace(file, file.Substring(file.LastIndexOf('/') + 1, (file.Length - file.LastIndexOf('/') - 1))); //everything after the last slash is the filename

                        DeviceFile newFile;
                        newFile = new DeviceFile(directory, newFileName, 0, true);
                        fileList.Add(newFile);
                    }
                    else
                    {
                        break;
                    }
                }
                return fileList;
            }

        }
    }
}
