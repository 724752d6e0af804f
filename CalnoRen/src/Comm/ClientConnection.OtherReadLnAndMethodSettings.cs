/*
 * Reads delimited lines from a connection buffer, wraps a few instrument commands, and decodes a
 * hex status package into voltage, current and optional bipot readings. ReadLnAsync keeps filling
 * the buffer until the delimiter arrives or the shared _stopwatch passes the timeout.
 * InterpretCmdStatusAsync gets its package from ReadPackageAsync and decodes fixed character
 * positions. It keeps _readingCount, _lastPotential and the two aux overflow flags between calls,
 * so its overflow correction depends on the order of successive readings.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using CalnoRen.Techniques;
using CalnoRen.Data;
using CalnoRen.Devices;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Provides communication functions with CalnoRen instruments.
    /// </summary>
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the text before the first delimiter and removes both that text and the delimiter
        /// from the buffer. For example, content "OK\nX" with '\n' gives lf 2, returns "OK" and
        /// leaves "X". A null buffer is replaced by a new one from CreateConnBuffer.
        /// </summary>
        private async Task<string> ReadLnAsync(char delimiter, long timeOut, bool throwOnTimeout, Buffer buffer)
        {
            if (buffer == null)
            {
                buffer = CreateConnBuffer();
            }

            int startSearch = 0;
            int lf = buffer.IndexOf(delimiter, startSearch);
            _stopwatch.Restart();
            while (lf == -1)
            {
                // Records the length before filling, so the next search covers only newly arrived
                // characters and not ones already scanned.
                startSearch = buffer.CharsInBuffer;
                await buffer.FillBufferAsync();
                lf = buffer.IndexOf(delimiter, startSearch);

                // The timeout is checked only after a fill attempt, so a fill that waits long
                // delays this check.
                if (lf == -1 && _stopwatch.ElapsedMilliseconds >= timeOut)
                {
                    if (throwOnTimeout)
                    {
                        throw new TimeoutException(CommErr.REC_TMOUT);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            string str = buffer.Content.ToString(0, lf);
            buffer.Content.Remove(0, lf + 1);

            return str;
        }

        /// <summary>
        /// Passes -1 for both numeric arguments and the Overlay measurement type to MeasureAsync,
        /// and returns its ActiveMeasurement unchanged.
        /// </summary>
        public async Task<ActiveMeasurement> ReadMethodSettingsAsync(Method method)
        {
            var rtr = await MeasureAsync(method, -1, -1, MeasType.Overlay);

            return rtr;
        }

        /// <summary>
        /// Sends 'L' through SendAndReceiveAsync with 0 and 5000, then writes the command.
        /// Exceptions go to OnCommError rather than to the caller, and the returned value is 0 on
        /// every path.
        /// </summary>
        public async Task<int> SendCommandAsync(string command)
        {
            ushort result = 0;
            try
            {
                await SendAndReceiveAsync('L', 0, 5000);
                await WriteCommandAsync(command, 1);
            }
            catch (Exception ecx)
            {
                OnCommError(ecx);
            }

            return result;
        }

        /// <summary>
        /// Uses the channel taken from Capabilities.ChannelPotential.
        /// </summary>
        public async Task<float> ReadADChannelPotentialAsync()
        {
            return await ReadADChannelPotentialAsync(Capabilities.ChannelPotential);
        }

        /// <summary>
        /// There is no await, so the task completes as soon as the BiPotCurrentRange setter
        /// returns; any exception from the setter is rethrown unchanged.
        /// </summary>
        async Task SetReadBiPotCurrentRangeAsync(CurrentRange range)
        {
            try
            {
                BiPotCurrentRange = range;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when the package is empty. Otherwise it reads characters 0-3 and 4-7 as two
        /// 16-bit hex fields, 8-9 as the DP/SW sign byte, 9 as the pretreatment digit, 10 as status
        /// bits and 12-15 as the extra value. A package shorter than 16 characters makes Substring
        /// throw.
        /// </summary>
        async Task<Status> InterpretCmdStatusAsync(Method method, Buffer buffer)
        {
            try
            {
                string cmdStr = await ReadPackageAsync(buffer);
                if (string.IsNullOrEmpty(cmdStr))
                {
                    return null;
                }
                string hexstate = cmdStr;
                CurrentReading currentReading = new CurrentReading();
                VoltageReading voltageReading = new VoltageReading()
                {
                    Range = new PotentialRange(PotentialRanges.pr1V),
                    TimingStatus = TimingStatus.Unknown,
                    ReadingStatus = ReadingStatus.Unknown
                };
                CurrentReading biPotCurrentReading = new CurrentReading();
                currentReading.CurrentRange = GetCurrentRangeFromPackage(hexstate);
                // For open circuit potentiometry, field 0 is ADC current already scaled by the
                // package's range factor, and field 4 is the measured potential.
                if (method is OpenCircuitPotentiometry)
                {
                    currentReading.Value = (double)Capabilities.ADCCurrent.FromRaw((int)HexToDec(hexstate.Substring(0, 4))) * currentReading.CurrentRange.Factor;
                    voltageReading.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(hexstate.Substring(4, 4)));
                }
                else if (method.MethodIsGalvanostatic)
                {
                    // For galvanostatic methods, field 0 is the applied DAC current, scaled by the
                    // technique's applied range. If the method is not IPotentiometric, the current
                    // keeps its default value.
                    CalnoRen.Techniques.IPotentiometric ocTechnique = method as CalnoRen.Techniques.IPotentiometric;
                    if (ocTechnique != null)
                    {
                        currentReading.Value = (double)Capabilities.DACCurrent.FromRaw((int)HexToDec(hexstate.Substring(0, 4))) * ocTechnique.AppliedCurrentRange.Factor;
                    }
                    voltageReading.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(hexstate.Substring(4, 4)));
                    ocTechnique = null;
                }
                else
                {
                    // For the remaining methods, field 0 is potential and field 4 is current; AC
                    // voltammetry calls FromRaw with an extra false argument.
                    if (Capabilities.DeviceType == enumDeviceType.CalnoRen)
                    {
                        //CalnoRen8 returns ADC value (where dac was written to)
                        voltageReading.Value = Capabilities.ADCPotential.FromRaw((int)HexToDec(hexstate.Substring(0, 4)));
                    }
                    else
                    {
                        voltageReading.Value = Capabilities.DACPotential.FromRaw((int)HexToDec(hexstate.Substring(0, 4)));
                    }
                    if (method is CalnoRen.Techniques.ACVoltammetry)
                    {
                        currentReading.Value = (double)Capabilities.ADCCurrent.FromRaw((int)HexToDec(hexstate.Substring(4, 4)), false);
                    }
                    else
                    {
                        currentReading.Value = (double)Capabilities.ADCCurrent.FromRaw((int)HexToDec(hexstate.Substring(4, 4)));
                    }
                }
                var acReadMethod = method as CalnoRen.Techniques.ACVoltammetry;
                if (acReadMethod != null)
                {
                    currentReading.Value *= acReadMethod.factorACI;
                }
                //CalnoRen4 communication firmware has weird biPot speccial case handling, should leave as is, CalnoRen8 has done the weird handling in the firmware. This revert its.
                if (Capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.offset)
                {
                    // In offset bipot mode, potential is rebuilt for every method except CV as
                    // Begin - 2*BiPot + raw. For example, 0.1 - 0.4 + 0.5 gives 0.2 V. For CV only
                    // BiPot is subtracted.
                    if (!(method is CyclicVoltammetry))
                    {
                        voltageReading.Value = method.BeginPotential - 2f * method.BiPotPotential + voltageReading.Value;
                    }
                    else
                    {
                        voltageReading.Value -= method.BiPotPotential;
                    }

                    //Correct for eventual AUX overflow that goes unnoticed by instrument
                    if (_readingCount > 0 && !_auxOverflowPositive && !_auxOverflowNegative)
                    {
                        //First reading cannot be jump be jump by default, so only calculate if not already up/down determined.
                        if (Math.Abs(_lastPotential - voltageReading.Value) > Capabilities.MaxPotential)
                        {
                            // Once either flag is set, this block no longer runs and nothing here
                            // clears the flag. For example, last 0.9 and new -1.0 with
                            // MaxPotential 1.5 gives a difference of 1.9, which sets positive.
                            _auxOverflowPositive = (_lastPotential - voltageReading.Value) > 0;
                            _auxOverflowNegative = (_lastPotential - voltageReading.Value) < 0;
                        }
                    }
                    // Stored before the overflow shift, so the next jump test compares uncorrected
                    // values.
                    _lastPotential = voltageReading.Value;

                    if (_auxOverflowNegative) //overflowed to negative
                    {
                        // Shifts the value by one full DAC span, VRange times Gain, in the
                        // detected direction.
                        voltageReading.Value -= Capabilities.DACPotential.VRange * Capabilities.DACPotential.Gain;
                    }
                    else if (_auxOverflowPositive)
                    {
                        voltageReading.Value += Capabilities.DACPotential.VRange * Capabilities.DACPotential.Gain;
                    }
                }

                if (!method.MethodIsGalvanostatic)
                {
                    if ((method is CalnoRen.Techniques.DifferentialPulse) || (method is CalnoRen.Techniques.SquareWave))
                    {
                        long sign = HexToDec(hexstate.Substring(8, 2));
                        switch (sign)
                        {
                            case 0x01:
                                currentReading.Value += (double)Capabilities.ADCCurrent.VRange * Capabilities.ADCCurrent.Gain;
                                break;
                            case 0xff: // 255
                                currentReading.Value -= (double)Capabilities.ADCCurrent.VRange * Capabilities.ADCCurrent.Gain;
                                break;
                            default:
                                break;
                        }
                    }

                    // Only non-galvanostatic current gets the package's range factor here.
                    currentReading.Value *= currentReading.CurrentRange.Factor;
                }

                // Character 10 is a hex digit read as bits: 1 means potential overload, 2 current
                // overload and 4 current underload. Underload is checked last, so it wins. For
                // example, 'A' (1010) sets only current overload.
                long currentRangeStatus = HexToDec(hexstate[10].ToString());
                bool overload = (currentRangeStatus & 1) == 1;
                // For OCP or galvanostatic methods, potential above 98% of MaxPotential also
                // counts as overload; for example, with a 2 V maximum, anything above 1.96 V.
                voltageReading.ReadingStatus = overload ? ReadingStatus.Overload : (method is OpenCircuitPotentiometry || method.MethodIsGalvanostatic) ? (voltageReading.Value > Capabilities.MaxPotential * 0.98 ? ReadingStatus.Overload : ReadingStatus.OK) : ReadingStatus.OK;
                currentReading.ReadingStatus = ReadingStatus.OK;
                if ((currentRangeStatus & 2) == 2)
                {
                    currentReading.ReadingStatus = ReadingStatus.Overload;
                }
                if ((currentRangeStatus & 4) == 4)
                {
                    currentReading.ReadingStatus = ReadingStatus.Underload;
                }

                // Characters 12-15 are decoded as bipot raw when ExtraValueMsk is BipotWE, and the
                // same value is also passed to Status.
                int vtime = (int)HexToDec(hexstate.Substring(12, 4));
                if (method.ExtraValueMsk == ExtraValueMask.BipotWE)
                {
                    double biPot = Capabilities.ADCBiPot.FromRaw(vtime);
                    biPotCurrentReading = new CurrentReading(biPot * method.BiPotCR.Factor, method.BiPotCR, GetCurrentStatus(biPot), TimingStatus.Unknown);
                }

                // Character 9 is parsed as a decimal digit; a non-digit leaves 0 before the cast
                // to the phase enum.
                int.TryParse(hexstate[9].ToString(), out int SystemStatusBits);
                Status.EnumPretreatmentPhase PretreatmentPhase = (Status.EnumPretreatmentPhase)SystemStatusBits;
                // Counted only after a successful decode, so the jump test first runs on the
                // second reading.
                _readingCount++;
                return new Status(voltageReading, currentReading, biPotCurrentReading, vtime, 0, PretreatmentPhase, Capabilities, null, double.NaN);
            }
            catch (Exception ecx)
            {
                // Rethrows with the original stack, leaving all handling to the caller.
                throw;
            }
        }
    }
}
