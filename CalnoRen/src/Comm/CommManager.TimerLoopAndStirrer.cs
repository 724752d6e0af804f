/*
 * Forwards stirrer, multiplexer-channel and bipotentiostat current-range commands to
 * ClientConnection, answers state queries, and runs the poll step that the poll timer invokes.
 * Each poll holds the connection's semaphore while either the active measurement or the connection
 * processes data. Any failure maps to the Error state. The timer is then re-armed as a one-shot
 * for whatever remains of TimerPeriod. On Error the poll disconnects instead of re-arming, and the
 * semaphore is released only when the state is not Error.
 */
using CalnoRen.Techniques;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        /// <summary>Enables or disables the stirrer</summary>
        /// <param name="enabled">True to enable the stirrer.</param>
        public async Task EnableStirrerAsync(bool enabled)
        {
            // The flag is set before the device call, so IsStirrerEnabledAsync reports the
            // requested value even if that call throws.
            stirrerEnabled = enabled;
            await ClientConnection.EnableStirrerAsync(enabled);
        }

        /// <summary>Selects the multiplexer channel</summary>
        /// <param name="channel">The channel to select.</param>
        public async Task SetMuxChannelAsync(int channel)
        {
            await ClientConnection.SetMuxChannelAsync(channel);
        }

        /// <summary>Returns false if the device is in the error state</summary>
        public async Task<bool> IsReadyAsync()
        {
            CommManager.DeviceState deviceState = await GetStateAsync();
            return deviceState != CommManager.DeviceState.Error;
        }


        /// <summary>Sets the current range of the bipotentiostat</summary>
        /// <param name="range">The current range.</param>
        public async Task SetBipotCRAsync(CurrentRange range)
        {
            await ClientConnection.SetBipotCRAsync(range);
            // Notifies listeners of the cell-state change only after the new range has been sent.
            OnCellStateChangedAsync();
        }

        internal async void TimerLoopAsync()
        {
            // With no poll timer, the method returns before taking the semaphore, so nothing is
            // processed or rescheduled.
            if (pollTimer == null)
                return;

            await ClientConnection.Semaphore.WaitAsync();
            try
            {
                try
                {
                    // Returning here still runs the finally block, which stops elapsedTimer and
                    // releases the semaphore but does not re-arm the timer, so polling halts while
                    // bipotOn is true.
                    if (bipotOn)
                        return;

                    if (ActiveMeasurement != null)
                    {
                        ActiveMeasurement.ProcessData();

                        // A successful processing pass during a measurement clears an earlier
                        // Error back to Measurement.
                        if (State == CommManager.DeviceState.Error)
                            State = CommManager.DeviceState.Measurement;
                    }
                    else
                    {
                        ClientConnection.ProcessData();

                        State = CommManager.DeviceState.Idle;
                    }
                }
                catch (CommException)
                {
                    State = CommManager.DeviceState.Error;
                }
                catch (NotSupportedException)
                {
                    State = CommManager.DeviceState.Error;
                }
                catch (IOException)
                {
                    State = CommManager.DeviceState.Error;
                }
                catch (InvalidOperationException)
                {
                    State = CommManager.DeviceState.Error;
                }
                catch (NullReferenceException)
                {
                    State = CommManager.DeviceState.Error;
                }
                catch (Exception generalException)
                {
                    // An invalid method script ends the measurement, or returns to Idle, without
                    // entering Error. It also clears SetterSent on the connection.
                    if (generalException is InvalidMethodScriptException)
                    {
                        if (ActiveMeasurement != null)
                            ActiveMeasurement.OnMeasurementEnded();
                        else
                            State = CommManager.DeviceState.Idle;
                        (ClientConnection as ClientConnectionMS).SetterSent = false;
                    }
                    else
                        State = CommManager.DeviceState.Error;
                }
            }
            finally
            {
                elapsedTimer.Stop();

                if (State == CommManager.DeviceState.Error)
                {
                    await DisconnectAsync(false, true);
                }
                else if (!bipotOn)
                {
                    try
                    {
                        // The due time is TimerPeriod minus the elapsed milliseconds, floored at
                        // 0. With a 500 ms period and 120 ms elapsed, the next poll runs in 380
                        // ms; with 700 ms elapsed it runs at once. A period of -1 makes the timer
                        // fire only once per re-arm. Exceptions from Change, such as on a disposed
                        // timer, are swallowed.
                        pollTimer?.Change((int)Math.Max(TimerPeriod - elapsedTimer.ElapsedMilliseconds, 0L), -1);
                    }
                    catch (Exception) { }
                }

                if (State != CommManager.DeviceState.Error)
                    ClientConnection.Semaphore.Release();
            }
        }

        /// <summary>Returns whether the stirrer is enabled</summary>
        public async Task<bool> IsStirrerEnabledAsync()
        {
            // Returns the cached flag; the device is not queried.
            return stirrerEnabled;
        }

        /// <summary>Returns whether the device is busy and still connected</summary>
        public async Task<bool> IsDeviceActiveAsync()
        {
            // The device counts as active only when a first read is not Idle and a second read is
            // not Disconnected. For example, Measurement then Measurement gives true, while
            // Measurement then Disconnected gives false.
            CommManager.DeviceState currentState = await GetStateAsync();
            bool isActive = currentState != CommManager.DeviceState.Idle;
            if (isActive)
            {
                CommManager.DeviceState secondState = await GetStateAsync();
                isActive = secondState != CommManager.DeviceState.Disconnected;
            }
            return isActive;
        }
    }
}
