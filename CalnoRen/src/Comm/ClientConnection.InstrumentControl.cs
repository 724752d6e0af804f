using CalnoRen.Core;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen.Comm;



namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        #region Methods
        /// <summary>
        /// Sets the DAC potential to specified value in Volts
        /// </summary>
        /// <param name="val">value in Volts</param>
        public virtual async Task SetPotentialAsync(float val)
        {
            // Only the low 16 bits of the raw value are sent, low byte first: 0x1234 goes out as
            // 0x34 and then 0x12.
            int d = Capabilities.DACPotential.ToRaw(val, true);
            // Instruments with the DPotControl feature take the potential through 'd', the same
            // command as the external analog output; all others use 'E'.
            if (Capabilities.HasFeature(DeviceFeatures.DPotControl))
                await RemoteControlAsync('d', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8));
            else
                await RemoteControlAsync('E', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8));
        }

        /// <summary>
        /// Calibrate offset on all channels
        /// Use ChannelCount for the correct number of registers
        /// Only perform for "external cell" setup
        /// Note that auto-ranging is switched off for all channels
        /// </summary>
        /// <param name="offset">the offset for each channel in Volts</param>
        public virtual void Calibrate(out double[] offset)
        {
            // The array always has 5 entries. Only the first channelCount entries are filled, and
            // the rest stay 0.
            offset = new double[5];

            int r;

            int channelCount = 3;
            if (Capabilities.DeviceType == enumDeviceType.CalnoRen3)
                channelCount = 5;

            // The reply has one leading character, then 4 hex digits per channel: 3 channels give
            // 13 characters and 5 channels give 21.
            int numBytes = 4 * channelCount + 1;

            var test = ReadResponse('N', numBytes, 3000);

            // Channel 0 is taken as unsigned, with no sign folding. On EmstatCapabilities the ADC
            // offset is added to it as well.
            offset[0] = HexToDec(test.Substring(1, 4)) * Capabilities.ADCPotential.Resolution;
			if (Capabilities is EmstatCapabilities)
				offset[0] += Capabilities.ADCPotential.Offset;
            for (int n = 1; n < channelCount; n++)
            {
                r = (int)HexToDec(test.Substring(1 + n * 4, 4));
                // Folds the 16-bit word into a signed value: "FFFF" is 65535, which becomes -1.
                if (r > 32768)
                    r -= 65536;
                offset[n] = r * Capabilities.ADCPotential.Resolution;
            }
        }

        /// <summary>
        /// Calibrates the AD channels sampled with simultaneous action
        /// Note that auto-ranging is switched off for all channels
        /// </summary>
        /// <returns> offset values in volts</returns>
        public virtual async Task<double[]> CalibrateResultAsync()
        {
            // The array always has 5 entries. Only the first channelCount entries are filled, and
            // the rest stay 0.
            double[] offsets = new double[5];
            int r;

            int channelCount = 3;
            if (Capabilities.DeviceType == enumDeviceType.CalnoRen3)
                channelCount = 5;

            // The reply has one leading character, then 4 hex digits per channel: 3 channels give
            // 13 characters and 5 channels give 21.
            int numBytes = 4 * channelCount + 1;

            var test = await ReadResponseAsync('N', numBytes, 3000).ConfigureAwait(false);

            // Channel 0 is taken as unsigned, with no sign folding. On EmstatCapabilities the ADC
            // offset is added to it as well.
            offsets[0] = HexToDec(test.Substring(1, 4)) * Capabilities.ADCPotential.Resolution;
			if (Capabilities is EmstatCapabilities)
				offsets[0] += Capabilities.ADCPotential.Offset;
            for (int n = 1; n < channelCount; n++)
            {
                r = (int)HexToDec(test.Substring(1 + n * 4, 4));
                // Folds the 16-bit word into a signed value: "FFFF" is 65535, which becomes -1.
                if (r > 32768)
                    r -= 65536;
                offsets[n] = r * Capabilities.ADCPotential.Resolution;
            }
            return offsets;
        }

        /// <summary>
        /// Calibrate offset on all channels Use ChannelCount for the correct number
        /// of registers
        /// Only perform for "external cell" setup
        /// </summary>
        public virtual void Calibrate()
        {
            // The offsets are discarded; only the calibration side effect on the instrument is
            // kept.
            double[] offsets;
            Calibrate(out offsets);
        }

        /// <summary>
        /// Calibrates the AD channels sampled with simultaneous action
        /// Note that auto-ranging is switched off for all channels
        /// </summary>
        public virtual async Task CalibrateAsync()
        {
            await CalibrateResultAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Function allows you to immediatly read back the current measurement
        /// </summary>
        /// <returns>the measured current as a float</returns>
        public virtual float ReadCurrent()
        {
            float res = ReadADChannelCurrent(Capabilities.ChannelCurrent);
            return res;
        }

        /// <summary>
        /// Reads the Current from the Channel Current Channel
        /// </summary>
        /// <returns></returns>
        public virtual async Task<float> ReadCurrentAsync()
        {
            return await ReadADChannelCurrentAsync(Capabilities.ChannelCurrent).ConfigureAwait(false);
        }

        /// <summary>
        /// Normally fired every time a reading of the current or potential is made.
        /// </summary>
        public event EventHandler PotentialOrCurrentChanged
        {
            // Lock-free subscribe: the combined delegate is stored only if the field still holds
            // the value it was built from. If another thread changed it in between, the loop
            // retries with the new value, so no concurrent subscription is lost.
            add
            {
                EventHandler handler = this.potentialOrCurrentChanged;
                while (true)
                {
                    EventHandler comparand = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref this.potentialOrCurrentChanged, value2, comparand);
                    if ((object)handler == (object)comparand)
                    {
                        break;
                    }
                }
            }
            // Same compare-and-swap retry as in add, so a concurrent add or remove is never
            // overwritten.
            remove
            {
                EventHandler handler = this.potentialOrCurrentChanged;
                while (true)
                {
                    EventHandler comparand = handler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref this.potentialOrCurrentChanged, value2, comparand);
                    if ((object)handler == (object)comparand)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handler that fires the PotentialOrCurrentChanged Event
        /// </summary>
        /// <param name="e">The Event Arguments containing the Potential or Current Value</param>
        protected void OnPotentialOrCurrentChanged(EventArgs e)
        {
            // The handler is copied to a local first, so a concurrent unsubscribe that sets the
            // field to null cannot cause a null call between the check and the invoke.
            EventHandler handler = this.potentialOrCurrentChanged;
            handler?.Invoke(this, e);
        }


        /// <summary>
        /// Sets the DAC current to the specified value in uA
        /// </summary>
        /// <param name="val">value in uA</param>
        public virtual void SetCurrent(double val)
        {
            // The last requested current is kept in uA, before conversion, even if the send then
            // fails.
            this._lastCurrentSet = (float)val;
            int d = Capabilities.DACCurrent.ToRaw((float)val, true);
            RemoteControl('D', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8));
        }

        /// <summary>
        /// Sets the DAC current to the specified value in uA
        /// </summary>
        /// <param name="val">value in uA</param>
        public virtual async Task SetCurrentAsync(double val)
        {
            this._lastCurrentSet = (float)val;

            int d = Capabilities.DACCurrent.ToRaw((float)val);

            await RemoteControlAsync('D', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the External Analog Output to the specified value in 16-bit
        /// </summary>
        /// <param name="val">value in 16-bit</param>
        public virtual void SetExternalOutput(float val)
        {
            // The float is stored before conversion and sending, so it holds the requested value
            // even if the command fails.
            SetStoredFloat(val);
            int d = Capabilities.DACAuxiliary.ToRaw(val, true);
            RemoteControl('d', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8));
        }
        /// <summary>
        /// Sets the External Analog Output to the specified value in 16-bit
        /// </summary>
        /// <param name="val">value in 16-bit</param>
        public virtual async Task SetExternalOutputAsync(float val)
        {
            SetStoredFloat(val);
            int d = Capabilities.DACAuxiliary.ToRaw(val, true);
            await RemoteControlAsync('d', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8));
        }

        /// <summary>
        /// Wrapper for the Measure method in the client connection API
        /// </summary>
        /// <returns>The created Thread</returns>
        public virtual ActiveMeasurement Measure()
        {
            var measureInstance = Measure(null);
            return measureInstance;

        }
        /// <summary>
        /// Wrapper for the Measure method in the client connection API, Gets started Asynchronously
        /// </summary>
        /// <returns>The created Thread</returns>
        public virtual async Task<ActiveMeasurement> MeasureAsync()
        {
            var measurement = await MeasureAsync(null).ConfigureAwait(false);
            return measurement;
        }

        /// <summary>
        /// Wrapper for the Measure method in the client connection API
        /// </summary>
        /// <returns>The created Thread</returns>
        public ActiveMeasurement Measure(Method m)
        {
            ActiveMeasurement measureInstance = this.Measure(m, -1, -1, MeasType.Overlay);
            return measureInstance;
        }

        /// <summary>
        /// Wrapper for the Measure method in the client connection API, Gets started Asynchronously
        /// </summary>
        /// <param name="m">The method to use for the measurement</param>
        /// <returns>The mesasured The created Thread</returns>
        public async Task<ActiveMeasurement> MeasureAsync(Method m)
        {
            var measureInstance = await this.MeasureAsync(m, -1, -1, MeasType.Overlay).ConfigureAwait(false);
            return measureInstance;
        }

        /// <summary>
        /// Implements the "Measure" Method from the previous Client Connection API.
        /// Will receive the measurement data into the new format and notify the API.Controller of a new measurement
        /// </summary>
        /// <param name="m">The Method to be used for the measurement</param>
        /// <param name="channel">The channel (only for multiplexed)</param>
        /// <param name="muxchannel">The mux channel (only for multiplexed)</param>
        /// <param name="measType">The type of measurement</param>
        /// <returns>the created Thread</returns>
        public virtual ActiveMeasurement Measure(Method m, int channel, int muxchannel, MeasType measType)
        {
            // Per-run state is reset before any command is sent, so a previous abort request or
            // step count cannot leak into this run.
            this.measureStep = 0;
            this.abortRequested = false;
            this.eepromLoaded = false;

            // Mux settings are only sent when the mux is driven through the protocol; an
            // aux-address mux is addressed through the digital output instead.
            if (m.MuxMethod != MuxMethod.None && Capabilities.MuxType == MuxType.Protocol)
                SetMuxSettings(Capabilities.MuxType, m.MuxSett);

            // A muxchannel of -1 means the caller picked no channel. In sequential mode the first
            // enabled channel is then used, for example {false, true, true} gives 1. If none is
            // enabled an exception is thrown before anything is measured.
            if (muxchannel != -1)
                SetMuxChannel(muxchannel);
            else if (m.MuxMethod == MuxMethod.Sequentially)
            {
                var ch = m.UseMuxChannel;
                int i = 0;
                while (i < ch.Length && !ch[i])
                    i++;
                if (i == ch.Length)
                    throw new ClientConnection.NoMuxChannelsEnabled(this);
                SetMuxChannel(i);
            }

            // Each call turns BipotWE off on the caller's Method when the capabilities do not
            // enable the bipotentiostat, so the flag stays cleared for later measurements with the
            // same Method.
            if (!Capabilities.EnableBipot && (m.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                m.ExtraValueMsk &= ~ExtraValueMask.BipotWE;

            var ret = m.ReceiveMeasurement(this, muxchannel, measType,null);
            // IsBipotOn is read from the mask only after ReceiveMeasurement has run, so it
            // reflects the mask as sent, after the step above.
            IsBipotOn = (m.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE;
            // While the second working electrode is in use, its state is revisited when the
            // measurement ends. Otherwise a fitted bipotentiostat is switched off explicitly, so
            // it does not stay active from an earlier run.
            if (IsBipotOn)
            {
                BiPotCurrentRange = m.BiPotCR;
                ret.EndMeasurement += ret_EndMeasurement;
            }
            else if (Capabilities.BiPotPresent)
            {
                SetBiPotOff();
            }

            ret.Channel = channel;
            return ret;
        }

        /// <summary>
        /// Implements the "Measure" Method from the previous Client Connection API.
        /// Will receive the measurement data into the new format and notify the API.Controller of a new measurement.
        /// Gets started Asynchronously
        /// </summary>
        /// <param name="m">The Method to be used for the measurement</param>
        /// <param name="channel">The channel (only for multiplexed)</param>
        /// <param name="muxchannel">The mux channel (only for multiplexed)</param>
        /// <param name="measType">The type of measurement</param>
        /// <returns>the created Task</returns>
        public virtual async Task<ActiveMeasurement> MeasureAsync(Method m, int channel, int muxchannel, MeasType measType, TaskBarrier taskBarrier = null)
        {
            // Per-run state is reset before any command is sent, so a previous abort request or
            // step count cannot leak into this run.
            this.measureStep = 0;
            this.abortRequested = false;
            this.eepromLoaded = false;

            // Mux settings are only sent when the mux is driven through the protocol; an
            // aux-address mux is addressed through the digital output instead.
            if (m.MuxMethod != MuxMethod.None && Capabilities.MuxType == MuxType.Protocol)
                await SetMuxSettingsAsync(Capabilities.MuxType, m.MuxSett).ConfigureAwait(false);

            // A muxchannel of -1 means the caller picked no channel. In sequential mode the first
            // enabled channel is then used, for example {false, true, true} gives 1. If none is
            // enabled an exception is thrown before anything is measured.
            if (muxchannel != -1)
                await SetMuxChannelAsync(muxchannel).ConfigureAwait(false);
            else if (m.MuxMethod == MuxMethod.Sequentially)
            {
                var ch = m.UseMuxChannel;
                int i = 0;
                while (i < ch.Length && !ch[i])
                    i++;
                if (i == ch.Length)
                    throw new ClientConnection.NoMuxChannelsEnabled(this);
                await SetMuxChannelAsync(i).ConfigureAwait(false);
            }


            // Each call turns BipotWE off on the caller's Method when the capabilities do not
            // enable the bipotentiostat, so the flag stays cleared for later measurements with the
            // same Method.
            if (!Capabilities.EnableBipot && (m.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                m.ExtraValueMsk &= ~ExtraValueMask.BipotWE;

            var ret = await m.ReceiveMeasurementAsync(this, muxchannel, measType, null, taskBarrier).ConfigureAwait(false);
            // IsBipotOn is read from the mask only after ReceiveMeasurement has run, so it
            // reflects the mask as sent, after the step above.
            IsBipotOn = (m.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE;
            // While the second working electrode is in use, its state is revisited when the
            // measurement ends. Otherwise a fitted bipotentiostat is switched off explicitly, so
            // it does not stay active from an earlier run.
            if (IsBipotOn)
            {
                BiPotCurrentRange = m.BiPotCR;
                ret.EndMeasurement += ret_EndMeasurement;
            }
            else if (Capabilities.BiPotPresent)
            {
                await SetBiPotOffAsync().ConfigureAwait(false);
            }

            ret.Channel = channel;
            return ret;
        }

        /// <summary>
        /// The bipotentiostat is only still reported as on when the cell is left on after the
        /// measurement and the method asked for it. A sender that is not an ActiveMeasurement
        /// counts as off.
        /// </summary>
        protected virtual void ret_EndMeasurement(object sender, EventArgs e)
        {
            ActiveMeasurement am = sender as ActiveMeasurement;
            if (am != null && am.Method.CellOnAfterMeasurement)
                IsBipotOn = (am.Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE;
            else
                IsBipotOn = false;
        }

        /// <summary>
        /// The remote command for reading the current Firmware Method ossibly useful when leaving the measurement unexpectedly.
        /// </summary>
        /// <returns>The method String (binary based version)</returns>
        /// <exception cref="InstrumentNotConnectedException">if it is not connected to an instrument</exception>
        /// <exception cref="TimeoutException">if the instrument does not respond within the timeout</exception>
		public virtual string GetCurrentMethod()
        {
            WriteMessage(ResourceStrings.GetString(-932514321));
            string test = ReadResponse('K', '*', true);
            return test;
        }

        /// <summary>
        /// The remote command for reading the current Firmware Method ossibly useful when leaving the measurement unexpectedly.
        /// </summary>
        /// <returns>The method String (binary based version)</returns>
        /// <exception cref="InstrumentNotConnectedException">if it is not connected to an instrument</exception>
        /// <exception cref="TimeoutException">if the instrument does not respond within the timeout</exception>
        public virtual async Task<string> GetCurrentMethodAsync()
        {
            await SendCommandAsync(ResourceStrings.GetString(-932514321)).ConfigureAwait(false);
            string test = await GetResponseAsync('K', '*', true).ConfigureAwait(false);
            return test;
        }

        /// <summary>
        /// Retrieves the method version of the current firmware
        /// </summary>
        /// <returns>the version of the Method Structure</returns>
		internal virtual int SendCommandReadWord(string methodVersionString)
        {
            ushort methodversion = 0;
            // Errors go to OnCommError instead of being thrown, so a return of 0 can mean either
            // failure or a real version 0.
            try
            {
                ReadResponse('L', 0, 5000);
                WriteMessage(methodVersionString);

                // The 4 hex digits are read as an unsigned 16-bit word.
                methodversion = (ushort)HexToDec(ReadPacket('k', 4, null));
            }
            catch (Exception e)
            {
                OnCommError(e);
            }
            return methodversion;
        }
        /// <summary>
        /// Retrieves the method version of the current firmware
        /// </summary>
        /// <returns>the version of the Method Structure</returns>
		internal virtual async Task<int> SendCommandReadWordAsync(string methodVersionString)
        {
            ushort methodversion = 0;
            // Errors go to OnCommError instead of being thrown, so a return of 0 can mean either
            // failure or a real version 0.
            try
            {
                await ReadResponseAsync('L', 0, 5000).ConfigureAwait(false);
                await SendCommandAsync(methodVersionString).ConfigureAwait(false);

                methodversion = (ushort)HexToDec(await GetResponseAsync('k', 4).ConfigureAwait(false));
            }
            catch (Exception e)
            {
                OnCommError(e);
            }
            return methodversion;
        }

        /// <summary>
        /// Sets the mux channel
        /// </summary>
        /// <param name="val">The mux channel number</param>
        public virtual void SetMuxChannel(int val)
        {
            // connectionIndex is updated before the command is sent, so it holds the requested
            // channel even if the send throws.
            connectionIndex = val;

            if (Capabilities.MuxType != MuxType.AuxAddress)
                RemoteControl('m', (long)val, 0);
            else
                SetDigitalOutput(val);
        }

        /// <summary>
        /// Wrapper for the setmuxchannel Method, Gets started Asynchronously
        /// </summary>
        /// <param name="val">The mux channel number</param>
        /// <returns>the created Task</returns>
        public virtual async Task SetMuxChannelAsync(int val)
        {
            // connectionIndex is updated before the command is sent, so it holds the requested
            // channel even if the send throws.
            connectionIndex = val;

            if (Capabilities.MuxType == MuxType.Protocol)
                await RemoteControlAsync('m', (long)val, 0).ConfigureAwait(false);
            else
                await SetDigitalOutputAsync(val).ConfigureAwait(false);
        }

        /// <summary>
        /// (for internal use only)
        /// Sets the digital output to the given value (for internal use)
        /// </summary>
        /// <param name="val">Byte representing output</param>
        public virtual void SetDigitalOutput(int val)
        {
            // Does nothing unless the mux uses aux addressing. The value is stored, then sent with
            // 0xFF as the second argument.
            if (Capabilities.MuxType == MuxType.AuxAddress)
            {
                SetStoredInt(val);
                RemoteControl('v', val, 0xFF);
            }
        }

        /// <summary>
        /// (for internal use only)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public virtual async Task SetDigitalOutputAsync(int val)
        {
            // Does nothing unless the mux uses aux addressing. The value is stored, then sent with
            // 0xFF as the second argument.
            if (Capabilities.MuxType == MuxType.AuxAddress)
            {
                SetStoredInt(val);
                await RemoteControlAsync('v', val, 0xFF).ConfigureAwait(false);
            }
        }

        public virtual void SetMuxSettings(MuxType type, Method.MuxSettings sett)
        {
            uint i;
            long sel0;
            long sel1;
            // Any failure is swallowed here. muxSettings is already assigned by then, even if the
            // command was not delivered.
            try
            {
                muxSettings = sett;
                // Packs 12 bits of channel settings with the mux type in the top 4 bits, sent low
                // byte first. For example, bits 0xABC with type 2 give 0x2ABC, so sel0 is 0xBC and
                // sel1 is 0x2A. Setting bits above 0xFFF are dropped.
                i = (uint)(sett.GetBits(type) & 0xFFF | (((int)type & 0x0F) << 12));
                sel0 = i & 0xFF;
                sel1 = (i >> 8) & 0xFF;
                RemoteControl('s', sel0, sel1);
            }
            catch
            { }
        }

        public virtual async Task SetMuxSettingsAsync(MuxType type, Method.MuxSettings sett)
        {
            uint i;
            long sel0;
            long sel1;
            muxSettings = sett;
            i = (uint)(sett.GetBits(type) & 0xFFF | (((int)type & 0x0F) << 12));
            sel0 = i & 0xFF;
            sel1 = (i >> 8) & 0xFF;
            await RemoteControlAsync('s', sel0, sel1).ConfigureAwait(false);
        }
        /// <summary>
        /// Read the mux adress from the device
        /// </summary>
        public virtual void ReadMuxInfo()
        {
            bool hasHWMux = false;
            long res = 0;
            try
            {
                hasHWMux = SupportsRemoteCommand('i');
                if (hasHWMux)
                {
                    RemoteControl('i', 0);
                    res = HexToDec(ReadPacketWithTimeout('i', 8, _timeOutInMilliSeconds, true, null));
                    // Protocol mux is accepted only when the low 16 bits of the reply equal this
                    // value. The upper 16 bits are then the channel count, so (8 << 16) | 15291
                    // gives 8 channels.
                    if ((res & 0xFFFF) == 15291)
                    {
                        Capabilities.NumMuxChannels = (int)(res >> 16) & 0xFFFF;
                        Capabilities.MuxType = MuxType.Protocol;
                        return;
                    }
                }
            }
            catch (Exception) { }

            // Any other reply, an unsupported 'i' command or any exception falls back to an
            // aux-address mux with the maximum channel count.
            Capabilities.NumMuxChannels = Capabilities.MaxMuxChannels;
            Capabilities.MuxType = MuxType.AuxAddress;
        }

        /// <summary>
        /// Read the mux adress from the device
        /// </summary>
        public virtual async Task ReadMuxInfoAsync()
        {
            bool hasHWMux = false;
            long res = 0;
            try
            {
                hasHWMux = SupportsRemoteCommand('i');
                if (hasHWMux)
                {
                    await RemoteControlAsync('i').ConfigureAwait(false);

                    res = HexToDec(await GetResponseAsync('i', (8), _timeOutInMilliSeconds, true).ConfigureAwait(false));
                    if ((res & 0xFFFF) == 15291)
                    {
                        Capabilities.NumMuxChannels = (int)(res >> 16) & 0xFFFF;
                        Capabilities.MuxType = MuxType.Protocol;
                        return;
                    }
                }
            }
            catch (Exception) { }

            // Any other reply, an unsupported 'i' command or any exception falls back to an
            // aux-address mux with the maximum channel count.
            Capabilities.NumMuxChannels = Capabilities.MaxMuxChannels;
            Capabilities.MuxType = MuxType.AuxAddress;
        }

        /// <summary>
        /// Enable or Disable the Stirrer
        /// </summary>
        /// <param name="val">boolean value for Stirrer.</param>
        public virtual void EnableStirrer(bool val)
        {
            // 1 switches the stirrer on and 2 switches it off. Stirrer is updated only after the
            // command returns, so it is left unchanged if the send throws.
            RemoteControl('v', val ? 1 : 2);
            Stirrer = val;
        }
        /// <summary>
        /// Enable or Disable the Stirrer, Gets started Asynchronously
        /// </summary>
        /// <param name="val">boolean value for Stirrer.</param>
        public virtual async Task EnableStirrerAsync(bool val)
        {
            // 1 switches the stirrer on and 2 switches it off. Stirrer is updated only after the
            // command returns, so it is left unchanged if the send throws.
            await RemoteControlAsync('v', val ? 1 : 2).ConfigureAwait(false);
            Stirrer = val;
        }

        /// <summary>
        /// Set the built-in potential offset of 1V
        /// </summary>
        /// <param name="val">boolean value for 1V</param>
        public virtual void SetPotentialOffset1V(bool val)
        {
            // Sent low byte first as elsewhere, so the raw word is 0x0FA0 (4000); disabling sends
            // 0.
            if (val) // internal 1V offset
                RemoteControl('e', 0xA0, 0x0F);
            else
                RemoteControl('e', 0x00, 0x00);
        }

        /// <summary>
        /// Set the built-in potential offset of 1V, Gets started Asynchronously
        /// </summary>
        /// <param name="val">boolean value for 1V</param>
        public virtual async Task SetPotentialOffset1VAsync(bool val)
        {
            if (val) // internal 1V offset
                await RemoteControlAsync('e', 0xA0, 0x0F).ConfigureAwait(false);
            else
                await RemoteControlAsync('e', 0x00, 0x00).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a sine as balanced ternary values in binary format
        /// </summary>
        /// <param name="Sine">Integer array containing inByte( = setup, inByte = buffer) values (0-242), see sine wave note.</param>
        /// <returns></returns>
        public virtual bool SendSine(uint[] Sine)
        {
            // If the 'l' exchange times out, false is returned and no values are sent. Each value
            // becomes 2 hex digits plus a comma, ended by '*': {5, 16} gives "05,10,*", and an
            // empty array gives just "*".
            StringBuilder Sendval = new StringBuilder();
            try
            {
                ReadResponse('l');
            }
            catch (TimeoutException)
            {
                return false;
            }

            foreach (uint i in Sine)
            {
                Sendval.Append(DecToHex(i, 2));
                Sendval.Append(',');
            }

            Sendval.Append('*');
            WriteMessage(Sendval.ToString());

            return true;
        }
        /// <summary>
        /// Send a sine as balanced ternary values in binary format
        /// </summary>
        /// <param name="Sine">Integer array containing inByte( = setup, inByte = buffer) values (0-242), see sine wave note.</param>
        /// <returns></returns>
        public virtual async Task<bool> SendSineAsync(uint[] Sine)
        {
            // If the 'l' command times out, false is returned and no values are sent. Each value
            // becomes 2 hex digits plus a comma, ended by '*': {5, 16} gives "05,10,*", and an
            // empty array gives just "*".
            StringBuilder Sendval = new StringBuilder();
            try
            {
                await SendCommandAsync("l").ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                return false;
            }

            foreach (uint i in Sine)
            {
                Sendval.Append(DecToHex(i, 2));
                Sendval.Append(',');
            }

            Sendval.Append('*');
            await SendCommandAsync(Sendval.ToString()).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Only single masks 0x01 (D0) and 0x02 (D1) are accepted. The mask itself is returned when
        /// the line matches and 0 when it does not; any other mask, including 0x03, throws
        /// NotSupportedException.
        /// </summary>
        public virtual uint ReadDigitalLine(byte bitmask)
        {
            switch (bitmask)
            {
                case (0x01):
                    return (ReadDigitalLineD0() ? bitmask : (uint)0);
                case (0x02):
                    return (ReadDigitalLineD1() ? bitmask : (uint)0);
                default:
                    throw new NotSupportedException(string.Format(ResourceStrings.GetString(-932517090), (object)ResourceStrings.GetString(-932514389), (object)bitmask));
            }
        }

        public virtual bool ReadDigitalLineD0()
        {
            SendSimpleCommand('r');
            // Only the first 2 of the 4 reply characters are compared with the fixed resource
            // string.
            return ReadPacket('r', 4, null).Substring(0, 2).Equals(ResourceStrings.GetString(-932514395));
        }

        public virtual bool ReadDigitalLineD1()
        {
            SendSimpleCommand('R');
            return ReadPacket('R', 4, null).Substring(0, 2).Equals(ResourceStrings.GetString(-932514395));
        }

        /// <summary>
        /// Reads the Digital Line, Gets started Asynchronously
        /// </summary>
        /// <param name="bitmask"></param>
        public virtual async Task<uint> ReadDigitalLineAsync(byte bitmask)
        {
            // Only single masks 0x01 (D0) and 0x02 (D1) are accepted. The mask itself is returned
            // when the line matches and 0 when it does not; any other mask, including 0x03, throws
            // NotSupportedException.
            switch (bitmask)
            {
                case (0x01):
                    return ((await ReadDigitalLineD0Async().ConfigureAwait(false)) ? bitmask : (uint)0);
                case (0x02):
                    return ((await Task.Run(ReadDigitalLineD1).ConfigureAwait(false)) ? bitmask : (uint)0);
                default:
                    throw new NotSupportedException(string.Format(ResourceStrings.GetString(-932517090), (object)ResourceStrings.GetString(-932514389), (object)bitmask));
            }
        }

        public virtual async Task<bool> ReadDigitalLineD0Async()
        {
            await SendCommandAsync("r").ConfigureAwait(false);
            return (await GetResponseAsync('r', 4).ConfigureAwait(false)).Substring(0, 2).Equals(ResourceStrings.GetString(-932514395));
        }

        /// <summary>
        /// DEPRECATED. Use ReadDigitalLine(1) instead
        /// </summary>
        /// <returns></returns>
        public virtual uint ReadAuxDigitalIn()
        {
            return (uint)(ReadDigitalLineD0() ? 1 : 0);
        }

        public virtual async Task<uint> ReadAuxDigitalInAsync()
        {
            return (uint)((await ReadDigitalLineD0Async().ConfigureAwait(false)) ? 1 : 0);
        }

        public void SetDACOffset(float offset)
        {
            // A bipolar conversion is used so a signed offset can be sent. 'O' sets the DAC offset
            // and 'o' sets the potential read offset, and both use the potential DAC scaling.
            int d = Capabilities.DACPotential.ToRawBiPolar(offset);
            RemoteControl('O', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8));
        }
        public async Task SetDACOffsetAsync(float offset)
        {
            int d = Capabilities.DACPotential.ToRawBiPolar(offset);
            await RemoteControlAsync('O', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8)).ConfigureAwait(false);
        }

        public void SetPotentialReadOffset(float offset)
        {
            // A bipolar conversion is used so a signed offset can be sent. 'O' sets the DAC offset
            // and 'o' sets the potential read offset, and both use the potential DAC scaling.
            int d = Capabilities.DACPotential.ToRawBiPolar(offset);
            RemoteControl('o', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8));
        }
        public async Task SetPotentialReadOffsetAsync(float offset)
        {
            int d = Capabilities.DACPotential.ToRawBiPolar(offset);
            await RemoteControlAsync('o', (long)(d & 0xFF), (long)((d & 0xFF00) >> 8)).ConfigureAwait(false);
        }
        #endregion

    }
}
