using System;
using System.Collections.Generic;
using CalnoRen.Comm;
using System.Threading.Tasks;
using CalnoRen.Windows;
using CalnoRen.Data;

namespace CalnoRen.Windows
{
    /// <summary>
    /// Every public method follows one pattern: leave the caller's synchronization context, take
    /// the connection's semaphore, run one command on Comm, then release in finally. Calls made
    /// through this class therefore reach the instrument one at a time.
    /// </summary>
    public class AsyncComm
    {
        /// <summary>
        /// Must be set before any method is called; every method dereferences Comm.ClientConnection
        /// first, so a null field or connection throws before the semaphore is taken and nothing
        /// needs releasing.
        /// </summary>
        public CommManager Comm;

        /// <summary>
        /// Returns the applied potential
        /// </summary>
        /// <returns></returns>
        public async Task<float> GetPotential()
        {
            // Awaiting this first moves the rest of the method off the caller's synchronization
            // context, so the continuations after the semaphore wait and the command do not need
            // the UI thread.
            await new SynchronizationContextRemover();
            // The semaphore belongs to the client connection, not to this wrapper, so any other
            // code that waits on the same semaphore is serialized with these calls too. The wait
            // is taken outside the try so that Release only runs after a successful acquire.
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.GetPotentialAsync();
            }
            finally
            {
                // Released in finally so a command that throws still frees the link; without it
                // every later call would wait forever.
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the potential.
        /// </summary>
        /// <param name="potential"></param>
        /// <returns></returns>
        public async Task SetPotential(float potential)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                // The semaphore stays held until the instrument call's task completes, not just
                // until it starts.
                await Comm.SetPotentialAsync(potential);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Returns the measured current.
        /// </summary>
        /// <returns></returns>
        public async Task<float> GetCurrent()
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.GetCurrentAsync();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the current output.
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
        public async Task SetCurrent(float current)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SetCurrentAsync(current);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Returns the current and manages auto-ranging.
        /// </summary>
        /// <returns></returns>
        public async Task<float> GetCurrentInRange()
        {
            // Goes through the same lock as GetCurrent, so the auto-ranging in ReadCurrentAsync
            // cannot interleave with other commands.
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                // Calls the connection directly rather than a Comm helper; the lock is still the
                // same connection semaphore.
                return await Comm.ClientConnection.ReadCurrentAsync();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the current range.
        /// </summary>
        /// <param name="cr"></param>
        /// <returns></returns>
        public async Task SetCurrentRange(CurrentRange cr)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SetCurrentRangeAsync(cr);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Returns the current measured at channel 0 of the Multiplexer.
        /// </summary>
        /// <returns></returns>
        public async Task<float> GetAnalogInput()
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.AnalogInputAsync();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the external output (base frequency).
        /// </summary>
        /// <param name="extoutput"></param>
        /// <returns></returns>
        public async Task SetExternalOutput(float extoutput)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SetExternalOutputAsync(extoutput);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the resistance at current channel, if a MUX16 is connected to the instrument
        /// </summary>
        /// <param name="channel">The current channel (index 1)</param>
        /// <returns></returns>
        public async Task SetCurrentMuxChannel(int channel)
        {
            // The channel index follows the convention in the summary above; no range check is
            // made here, the value is passed on unchanged.
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SetCurrentMuxChannelAsync(channel);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the settings for any Mux Type (MUX16, MUX16MP, MUX8)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sett"></param>
        /// <returns></returns>
        public async Task SetMuxSettings(MuxType type, Method.MuxSettings sett)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.ClientConnection.SetMuxSettingsAsync(type, sett);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the digital output lines.
        /// </summary>
        /// <param name="val">A number in the range 0-15, specifieing the binary value of the 4 bits</param>
        /// <returns></returns>
        public async Task SetCurrentDigitalOutput(int val)
        {
            // Only 4 bits are meaningful per the summary above; this wrapper does not check the
            // range, so values outside it reach the instrument call as given.
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SetCurrentDigitalOutputAsync(val);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Returns information about the device, such as the model number and serial number.
        /// </summary>
        /// <returns></returns>
        public async Task<DeviceSerial> GetDeviceSerial()
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.GetDeviceSerialAsync();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the status info that is reested when the potentiostat is idle (i.e. not doing a measurement).
        /// </summary>
        /// <param name="on"> Status info on or off.</param>
        /// <returns></returns>
        public async Task SetStatusWhenIdle(bool on)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SetStatusWhenIdleAsync(on);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Switches the cell or simulation cell on/off.
        /// </summary>
        /// <param name="cellOn"></param>
        /// <returns></returns>
        public async Task SetCell(bool cellOn)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SetCellOnAsync(cellOn);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the instrument mode to either mode_measure_cv or mode_amperometric.
        /// In normal measurement modes, use the method's Perform() instead.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="CellOn"></param>
        /// <param name="cr"></param>
        /// <returns></returns>
        public async Task SendModeCR(EnumMode mode, bool CellOn, CurrentRange cr)
        {
            // Holds the lock across the whole mode, cell and range change, so no other command
            // through this semaphore can run between those settings.
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SendModeCRAsync(mode, CellOn, cr);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the stirrer switch for a active stirrer control on PS-Board 
        /// </summary>
        /// <param name="on"></param>
        /// <returns></returns>
        public async Task SetStirrer(bool on)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SetStirrerAsync(on);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Aborts the current measurement.
        /// </summary>
        /// <returns></returns>
        public async Task Abort()
        {
            // Abort queues on the same semaphore as every other call, so it is sent only after any
            // command already holding the lock has finished.
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.AbortAsync();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Skips the pre-treatment of the current measurement.
        /// </summary>
        /// <returns></returns>
        public async Task SkipPretreatment()
        {
            // Like Abort, this waits for the lock, so it is not sent while another command holds
            // the link.
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                await Comm.SkipPretreatmentAsync();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Reads the Digital I/O line D0 -> ADC0_Pin10
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ReadDigitalLineD0()
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.ClientConnection.ReadDigitalLineD0Async();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Gets information about the files stored on the device. 
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public async Task<List<DeviceFile>> GetDeviceFiles(string dir)
        {
            await new SynchronizationContextRemover();
            // The directory listing is one locked operation; the returned list is built before the
            // lock is released.
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.ClientConnection.GetDeviceFilesAsync(dir);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Gets the total size of the device in bytes. 
        /// </summary>
        /// <returns></returns>
        public async Task<uint> GetDeviceSize()
        {
            // The size is returned as uint, so values stay within 0 to uint.MaxValue bytes.
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.ClientConnection.GetDeviceSizeAsync();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Gets the free space on the device, in bytes. 
        /// </summary>
        /// <returns></returns>
        public async Task<uint> GetDeviceFree()
        {
            // Free space is read in its own locked call, so a size and a free value read one after
            // the other are not taken atomically together.
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.ClientConnection.GetDeviceFreeAsync();
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>
        /// Gets information about a particular file stored on the device. 
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<DeviceFile> GetDeviceFile(string filePath)
        {
            await new SynchronizationContextRemover();
            await Comm.ClientConnection.Semaphore.WaitAsync();
            try
            {
                return await Comm.ClientConnection.GetDeviceFileAsync(filePath);
            }
            finally
            {
                Comm.ClientConnection.Semaphore.Release();
            }
        }
    }
}
