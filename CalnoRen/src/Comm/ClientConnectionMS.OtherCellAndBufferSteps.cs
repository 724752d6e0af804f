/*
 * Partial-class helpers that drive the instrument through method scripts and commands. They return
 * the cell to a neutral potentiostatic state with its outputs zeroed, read the offline buffer,
 * take a single voltage reading, raise an async notification and send a formatted numeric command.
 * Each helper awaits its device calls one after another, so the steps run in the order written.
 */
using System;
using System.Threading.Tasks;

using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        private async Task ResetCellStateAsync()
        {
            // The cell is switched off in potentiostatic mode on the 1 µA and 1 V ranges before
            // the potential is zeroed. LastCurrentSet is then reset to 0 so it matches the zeroed
            // output.
            await SendModeCellStateRangesAsync(EnumMode.Potentiostatic, on: false, CurrentRange.FromMicroamps(1.0), new PotentialRange(PotentialRanges.pr1V));
            await SetPotentialAsync(0f);
            LastCurrentSet = 0f;
            // The bipotentiostat steps run only when the capabilities report one.
            if (Capabilities.BiPotPresent)
            {
                await SetBiPotOffAsync();
                await SetBipotCRAsync(new CurrentRange(CurrentRanges.cr1uA));
                await SetBiPotPotentialAsync(0f);
                await SetPSBiPotModeAsync(Method.EnumCalnoRenBipotMode.constant);
            }

            bool supportsIRDropComp = base.Capabilities.SupportsIRDropComp;
            // The digital output is zeroed only when the device type is known and is neither
            // EmStatDuo nor MultiEmStatPico. With no serial info, this step is skipped.
            if (_deviceSerial != null && _deviceSerial.Type != DeviceType.EmStatDuo && _deviceSerial.Type != DeviceType.MultiEmStatPico)
            {
                await SetDigitalOutputAsync(0);
            }

            if (base.Capabilities.SupportsAuxiliaryControl)
            {
                await SetExternalOutputAsync(0f);
            }
        }

        private async Task ApplyBipotCurrentRangeAsync(CurrentRange range)
        {
            await eed(true, BiPotMode, range, eea());
        }

        private async Task ReadOfflineBufferAsync()
        {
            MethodScript script = ebz();
            ebj = DateTime.Now;
            try
            {
                // The device buffer is cleared before the script starts, so leftover bytes are not
                // parsed as buffer data.
                await Device.ClearBufferAsync();
                // Both timeouts scale the base value. For example, a base of 1000 ms gives 5000
                // and 2000.
                string databytes = await StartGetterMethodScriptAsync(script.ToString(), _timeOutInMilliSeconds * 5, expectResult: true, _timeOutInMilliSeconds * 2);
                OfflineBuffer data = new OfflineBuffer(databytes);
                await __n4e27eab5dd38eff9efed38ce(data);
                databytes = null;
            }
            catch (Exception ex)
            {
                // A failure is reported through OnCommError with the original exception wrapped,
                // not rethrown, so the awaiting caller completes normally.
                OnCommError(new Exception(StringTable.Get(-932515958), ex));
            }
        }

        private async Task<float> ReadVoltageAsync(int phase)
        {
            PotentialMeasurementScript2 script = new PotentialMeasurementScript2(eax);
            string response = await StartGetterMethodScriptAsync(script.ToString(), _timeOutInMilliSeconds * 5, expectResult: false, _timeOutInMilliSeconds * 2);
            // The first and last characters of the response are stripped before parsing. For
            // example, a 6-character response keeps characters 1 to 4.
            edr(new string[] { response.Substring(1, response.Length - 2) }, out VoltageReading reading, ReadingStatus.Unknown, 1);
            return (float)reading.Value;
        }

        private async Task NotifyHandlersAsync()
        {
            // Handlers are awaited only when one is attached.
            if (ebg != null)
            {
                await ebg.InvokeAsync(this, EventArgs.Empty);
            }
        }

        private async Task SendCommandAndReadAsync(ulong value)
        {
            string prefix = value.ToString(StringTable.Get(-932515908));
            string command = StringTable.Get(-932515915) + prefix + StringTable.Get(-932516961);
            await SendCommandAsync(command);
            // The reply is read up to a newline within twice the base timeout.
            await ReadResponseWithTimeoutAsync('S', '\n', _timeOutInMilliSeconds * 2, true, null, true);
        }
    }
}
