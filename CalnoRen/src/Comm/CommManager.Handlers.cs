/*
 * Holds fields and small handlers shared by the other CommManager parts. When a measurement
 * begins, its begin event is awaited and then each curve is reported as begun and watched until it
 * finishes. The Measuring and Pretreating handlers map measurement progress onto device state
 * changes, and the after-end handler forwards the finished measurement once.
 */
using System;
using System.Threading.Tasks;
using CalnoRen.Plottables;

namespace CalnoRen.Comm
{
    public partial class CommManager
    {
        /// <summary>Listeners told when a measurement has ended completely.</summary>
        private AsyncEventHandler<Measurement> MeasurementEnded;

        private bool stirrerEnabled;
        private bool potentialOffset1VPositive;
        private bool _usealternativecommmode;
        /// <summary>
        /// Created by StartCellOffTimerAsync, then disposed and set to null by OnCellOffTimer after
        /// it fires.
        /// </summary>
        private System.Threading.Timer cellOffTimer;

        private void OnPropertyUpdated(EventArgs e) => potentialOrCurrentChanged?.Invoke(this, e);

        /// <summary>One pass of the poll loop: the active measurement reads what has arrived.</summary>
        private void RunMeasurementLoop() => ActiveMeasurement?.ProcessData();

        /// <summary>
        /// The CellOn setter sends the mode and current-range command and raises the cell-state
        /// notification.
        /// </summary>
        private void SwitchCellOffAndReset() => CellOn = false;

        // Async twins of the measurement handlers in CommManager.ModeCellAndMeasurementHandlers.cs.

        private async Task HandleBeginMeasurementAsync(object sender, ActiveMeasurement e)
        {
            // Awaited first, so its handlers run before any curve is reported as begun.
            if (beginMeasurementAsync != null)
                await beginMeasurementAsync.InvokeAsync(this, new BeginMeasurementEventArgsAsync(e, Device, CellOn));
            foreach (Curve curve in e)
            {
                RaiseBeginReceiveCurve(curve);
                // newCurve_Finished detaches itself, so each curve is reported as received once.
                curve.Finished += newCurve_Finished;
            }
        }

        private Task ActiveMeasurement_MeasuringAsync(object sender, EventArgs e) => OnStateChangedAsync(DeviceState.Measurement);

        private Task ActiveMeasurement_PretreatingAsync(object sender, EventArgs e) => OnStateChangedAsync(DeviceState.Pretreatment);

        private Task ActiveMeasurement_AfterEndMeasurementAsync(object sender, EventArgs e)
        {
            ((Measurement)sender).AfterEndMeasurementAsync -= ActiveMeasurement_AfterEndMeasurementAsync;
            // The handler was detached on the line above, so this forwarding happens once per
            // measurement.
            afterEndMeasurement?.Invoke(this, (Measurement)sender);
            return Task.CompletedTask;
        }
    }
}
