/*
 * Defines the galvanostatic fast impedance technique, which measures impedance at one fixed
 * frequency repeatedly over time instead of sweeping a frequency range. The property overrides pin
 * the inherited sweep settings: scan type and frequency type are fixed, the frequency count is
 * always 1, MinFrequency and MaxFrequency both read and write FixedFrequency, and the remaining
 * setters discard their values. Validate checks device support first, then adds interval and
 * point-count checks to the base results. The receive methods create a FastGImpedimetricMeasMS,
 * ToMethodScript creates a MethodScriptFGIS, and DefaultMSVars maps frequency, real impedance,
 * imaginary impedance and time to indices 0 to 3.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalnoRen.Core.Techniques
{
    /// <summary>
    /// FastImpedanceGstat, a CalnoRen technique
    /// </summary>
    /// <remarks>
    /// A FastImpedanceGstat object can be obtained by either creating a new object using new() or by using serialization.
    /// After having configured all settings, a method file can be written by calling <see cref="CalnoRen.Method.ToFile"/>.
    /// The measurement object will be available through the <see cref="CalnoRen.Comm.ActiveMeasurement.Measurement"/> property on the <see cref="Comm.ActiveMeasurement"/> object.
    /// </remarks>
    public class FastImpedanceGstat : ImpedimetricGstatMethod
    {
        /// <summary>
        /// See <see cref="TechniqueInfo.Name"/>
        /// </summary>
        public const string Name = "Fast Galvanostatic Impedance Spectroscopy";

        /// <summary>
        /// See <see cref="TechniqueInfo.ShortName"/>
        /// </summary>
        public const string ShortName = "FGIS";

        /// <summary>
        /// See <see cref="TechniqueInfo.MethodID"/>
        /// </summary>
        public const string MethodID = "fgis";

        /// <inheritdoc />
        public override string ToString() => FastImpedanceGstat.Name;

        /// <inheritdoc />
        public override string ToShortString() => FastImpedanceGstat.ShortName;

        /// <inheritdoc />
        public override string GetMethodID() => FastImpedanceGstat.MethodID;

        /// <summary>Time one frequency scan takes on the instrument; the interval between scans must allow it.</summary>
        private float GetMinimumIntervalTime() => GetDeviceCapabilities().GetEstimatedFrequencyScanDuration(this);

        /// <inheritdoc/>
        public override enumScanType ScanType { get => enumScanType.TimeScan; set { } }

        /// <inheritdoc />
        public override enumFrequencyType FreqType { get => enumFrequencyType.Fixed; set { } }
        /// <inheritdoc />
        public override float MinFrequency { get => FixedFrequency; set => FixedFrequency = value; }
        /// <inheritdoc />
        public override float MaxFrequency { get => FixedFrequency; set => FixedFrequency = value; }
        /// <inheritdoc />
        public override int nFrequencies { get => 1; set { } }
        /// <inheritdoc />
        public override bool ShowTDDMS { get => false; set { } }
        /// <inheritdoc />
        public override float SamplingTimeMS { get => 0.0001f; set { } }

        /// <inheritdoc />
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            // An unsupported device returns one error at once, so base validation and the checks
            // below never run; SupportsFastImpedance accepts DefaultCapabilities, or MethodScript
            // capabilities with MaxOfflinePoints above 10000.
            if (!capab.SupportsFastImpedance())
                return new List<MethodError> { new MethodError("This device does not support FGIS.", enumTechniqueParameter.None, true) };

            List<MethodError> errors = base.Validate(capab, isVersusOCP);
            // The device minimum applies only to MethodScript capabilities; any other
            // capabilities, or an interval at or above that minimum, fall through to the 50 ms
            // check instead.
            if (capab is MethodScriptDeviceCapabilities msCapab && IntervalTime < msCapab.MinimumOfflineEISIntervalTime)
            {
                errors.Add(new MethodError(
                    $"Interval time exceeds device limit (minimum = {msCapab.MinimumOfflineEISIntervalTime} s )",
                    enumTechniqueParameter.IntervalTime,
                    true));
            }
            else if (IntervalTime > 0.05)
            {
                // This is passed false where the other checks pass true; for example, an
                // IntervalTime of 0.1 s adds this entry.
                errors.Add(new MethodError(
                    $"Interval time of more than 50 ms will significantly reduce the measurement speed.",
                    enumTechniqueParameter.IntervalTime,
                    false));
            }

            // This check is independent of the ones above, so a short interval can produce both a
            // device-limit entry and this one; the scan-duration estimate is computed again for
            // the message.
            if (IntervalTime < GetMinimumIntervalTime())
            {
                errors.Add(new MethodError(
                    $"Interval time is too short, it must be at least {GetMinimumIntervalTime()} s to allow for the spectroscopy measurement to be completed within the interval",
                    enumTechniqueParameter.IntervalTime,
                    true));
            }

            // Integer division rounds down; for example, MaxOfflinePoints of 30000 allows 10000
            // points and 10001 allows 3333.
            int fisMaxPoints = capab.MaxOfflinePoints / 3;
            if (nPoints > fisMaxPoints)
            {
                // This entry uses enumTechniqueParameter.None instead of a specific parameter.
                errors.Add(new MethodError(
                    $"Number of points ({nPoints}) exceeds device capability {fisMaxPoints}. Max number of points reduced to {fisMaxPoints}",
                    enumTechniqueParameter.None,
                    true));
            }

            // The method adds at most three entries to the base list: one from the
            // device-minimum/50 ms pair, one for a too-short interval and one for too many points.
            return errors;
        }

        /// <inheritdoc />
        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer? measBuff = null)
        {
            // The synchronous overload only constructs the measurement and takes no task barrier,
            // unlike the async overload.
            return new FastGImpedimetricMeasMS(c, this, muxChannel, measType, measBuff);
        }

        /// <inheritdoc />
        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer? measBuff = null, TaskBarrier? taskBarrier = null)
        {
            var meas = new FastGImpedimetricMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            // The measurement is returned only after ContinueMeasurementAsync completes.
            await meas.ContinueMeasurementAsync();
            return meas;
        }

        /// <inheritdoc />
        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS? connMS = null)
        {
            // Script generation is handed to MethodScriptFGIS along with this method's settings,
            // the capabilities, the editor flag and the optional connection.
            return new MethodScriptFGIS(this, capabilities, forEditor, connMS);
        }
        /// <inheritdoc />
        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters) => new List<(string Name, bool IsInput, int Index, int Cell)>()
        {
            (parameters.FrequencyVariable, true, 0, 0),
            (parameters.RealImpedanceVariable, true, 1, 0),
            (parameters.ImaginaryImpedanceVariable, true, 2, 0),
            (parameters.TimeVariable, true, 3, 0)
        };
    }
}
