/*
 * Reads hex values and frequency replies from the device buffer, and sends DAC potential commands
 * to it. Each potential setter converts volts to a raw DAC value and sends it through
 * RemoteControlAsync as a low byte and a high byte. RunExclusiveAsync runs a task while holding
 * Semaphore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        #region Methods


        /// <summary>
        /// Each pass peeks one character. If it is the delimiter and more than offset characters
        /// are buffered, it pops offset + 1 characters, drops the delimiter and parses the rest as
        /// hex. For example, with offset 4, "|00FF" gives 255. Any other character ends the loop.
        /// </summary>
        internal async Task<List<int>> ReadHexListAsync(char delimiter, int offset)
        {
            bool finished = false;
            List<int> values = new List<int>();
            do
            {
                int current = await GetBuffer().PeekAsync();
                if (current == delimiter && GetBuffer().CharsInBuffer > offset)
                {
                    string rawText = await GetBuffer().PopAsync(offset + 1, 0);
                    string hexText = rawText.Substring(1);
                    values.Add(Convert.ToInt32(HexToDec(hexText)));
                }
                else
                {
                    // 42 is '*'. The loop ends here without setting finished.
                    if (current == 42)
                    {
                        break;
                    }
                    finished = true;
                }
            }
            while (!finished);
            return values;
        }

        internal async Task<long> ReadPowerFrequencyAsync(int index)
        {
            await RemoteControlAsync('a', index, (long)Method.PowerFreq);
            string text = await ReadPacketAsync('a', 4, null);
            return HexToDec(text);
        }

        internal async Task SetAuxiliaryPotentialAsync(float potential)
        {
            SetStoredFloat(potential);
            int raw = Capabilities.DACAuxiliary.ToRaw(potential, true);
            // Low byte first, then high: raw 0x1234 sends 0x34 and 0x12.
            await RemoteControlAsync('d', raw & 0xFF, (raw & 0xFF00) / 256);
        }

        internal async Task SetBipotPotentialAsync(float potential)
        {
            // BipotPotential stores the value the caller asked for. The DAC gets the corrected,
            // negated value.
            BipotPotential = potential;
            potential = Capabilities.BiPotCalibration.GetCorrectedPSBiPotPotential(potential);
            int raw = Capabilities.DACBiPot.ToRaw(-potential, true);
            await RemoteControlAsync('d', raw & 0xFF, (raw & 0xFF00) / 256);
        }

        internal async Task RunExclusiveAsync(Task task)
        {
            await Semaphore.WaitAsync();
            try
            {
                // Start requires an unstarted task. The finally block releases Semaphore even if
                // the task fails.
                task.Start();
                await task;
            }
            finally
            {
                Semaphore.Release();
            }
        }

        internal async Task SetBiPolarPotentialAsync(float potential)
        {
            int raw = Capabilities.DACPotential.ToRawBiPolar(potential);
            await RemoteControlAsync('O', raw & 0xFF, (raw & 0xFF00) / 256);
        }

        internal async Task EndMeasurementAsync(object sender, EventArgs e)
        {
            ret_EndMeasurement(sender, e);
        }

        #endregion
    }
}
