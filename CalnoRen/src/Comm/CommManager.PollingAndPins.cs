/*
 * Runs the periodic data poll for a device connection and offers small helpers for digital pins,
 * cell status and bipot current range. Each poll step takes the connection semaphore, then either
 * lets the active measurement process incoming data or lets the connection process it when no
 * measurement runs. Failures move the device to the Error state. The finally block then
 * disconnects on Error, or re-arms the poll timer as a one-shot for the rest of the period. While
 * bipot mode is on, steps return early and do not re-arm the timer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen.Devices;
using CalnoRen.Techniques;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Class to manage communication with CalnoRen devices
    /// </summary>
    public partial class CommManager : IDisposable
    {
        /// <summary>  
        /// Processes the available data each time the polling timer elapses.  
        /// </summary>  
        /// <param name="state">State object passed by the timer.</param>
        public async void PollDataStepAsync(object state)
        {
            // Checked before waiting on the semaphore so a bipot session is not blocked; returning
            // here skips the timer re-arm, so polling stays stopped.
            if (bipotOn)
            {
                return;
            }

            // Measures how long this step takes so the next due time can subtract it.
            this.elapsedTimer.Restart();
            if (this.pollTimer == null)
            {
                return;
            }

            await ClientConnection.Semaphore.WaitAsync();

            try
            {
                try
                {
                    // Checked again because bipot may have been switched on while this step
                    // waited; returning here still runs the finally block, which releases the
                    // semaphore but does not re-arm the timer.
                    if (bipotOn)
                    {
                        return;
                    }

                    if (ActiveMeasurement != null)
                    {
                        await ActiveMeasurement.ProcessDataAsync();
                        // A processing pass that succeeds while the state is Error returns the
                        // device to Measurement.
                        if (State == DeviceState.Error)
                        {
                            await OnStateChangedAsync(DeviceState.Measurement);
                        }
                    }
                    else
                    {
                        await ClientConnection.ProcessDataAsync();
                        // With no measurement running, a successful pass puts any other state back
                        // to Idle.
                        if (State != DeviceState.Idle)
                        {
                            await OnStateChangedAsync(DeviceState.Idle);
                        }
                    }
                }
                catch (CommException)
                {
                    await OnStateChangedAsync(DeviceState.Error);
                }
                catch (NotSupportedException)
                {
                    await OnStateChangedAsync(DeviceState.Error);
                }
                catch (IOException)
                {
                    await OnStateChangedAsync(DeviceState.Error);
                }
                catch (InvalidOperationException)
                {
                    await OnStateChangedAsync(DeviceState.Error);
                }
                catch (NullReferenceException)
                {
                    await OnStateChangedAsync(DeviceState.Error);
                }
                catch (Exception ex)
                {
                    // A script error does not mark the device as failed: it ends the active
                    // measurement, or returns to Idle, and clears SetterSent on the connection.
                    if (ex is InvalidMethodScriptException)
                    {
                        if (this.ActiveMeasurement != null)
                        {
                            await this.ActiveMeasurement.OnMeasurementEndedAsync();
                        }
                        else
                        {
                            await OnStateChangedAsync(DeviceState.Idle);
                        }
                        (ClientConnection as ClientConnectionMS).SetterSent = false;
                    }
                    else
                    {
                        await OnStateChangedAsync(DeviceState.Error);
                    }
                }
            }
            finally
            {
                this.elapsedTimer.Stop();
                // Only the Error state leads to a disconnect; the semaphore is left held in that
                // case.
                if (this.State == DeviceState.Error)
                {
                    await this.DisconnectAsync(false, true);
                }
                else if (!bipotOn)
                {
                    try
                    {
                        // Due time is the period minus the work time, clamped at zero: with a 500
                        // ms period and a 120 ms step the next poll is in 380 ms, and a 700 ms
                        // step gives 0. Timeout.Infinite makes it fire once, and exceptions from
                        // Change are ignored.
                        this.pollTimer?.Change((int)Math.Max(TimerPeriodAsync - elapsedTimer.ElapsedMilliseconds, 0L), Timeout.Infinite);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (this.State != DeviceState.Error)
                {
                    ClientConnection.Semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Reads the digital lines on the device and checks whether the given pins are set.
        /// </summary>
        /// <param name="pins"></param>
        /// <returns></returns>
        public async Task<bool> ReadPinAsync(byte pins)
        {
            uint pinValue = await ClientConnection.ReadDigitalLineAsync(pins);
            // True only when every requested bit is set: pins 0x05 with value 0x07 gives true, and
            // with value 0x04 gives false.
            return (pinValue & pins) == pins;
        }

        /// <summary>
        /// Sets the digital output on the device.
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public async Task SetPinAsync(int pin)
        {
            await ClientConnection.SetDigitalOutputAsync(pin);
        }

        /// <summary>
        /// Retrieves whether the cell is on
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetCellAsync()
        {
            // Returns the connection's IsCellOn value without awaiting anything.
            return ClientConnection.IsCellOn;
        }

        /// <summary>
        /// Sets the device state to error when the event is raised
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async Task ClientConnection_OnConnectionClosedUnexpected(object sender, EventArgs e)
        {
            // Moves the device to Error when the connection closes unexpectedly.
            await this.OnStateChangedAsync(DeviceState.Error);
        }


        /// <summary>
        /// Async method to Set Bipot On And CR
        /// </summary>
        /// <param name="curRange">Current range.</param>
        /// <returns></returns>
        public async Task SetBipotOnAndCurrentRangeAsync(CurrentRange curRange)
        {
            // When bipot is off, nothing is sent and the call completes without effect.
            if (IsBipotOn)
            {
                await ClientConnection.SetBiPotOnAndCRAsync(curRange);
            }
        }
    }
}
