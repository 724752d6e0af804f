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
    /// FastImpedance, a CalnoRen technique
    /// </summary>
    /// <remarks>
    /// A FastImpedance object can be obtained by either creating a new object using new() or by using serialization.
    /// After having configured all settings, a method file can be written by calling <see cref="CalnoRen.Method.ToFile"/>.
    /// The measurement object will be available through the <see cref="CalnoRen.Comm.ActiveMeasurement.Measurement"/> property on the <see cref="Comm.ActiveMeasurement"/> object.
    /// </remarks>
    public class FastImpedance : ImpedimetricMethod
    {
        /// <summary>
        /// See <see cref="TechniqueInfo.Name"/>
        /// </summary>
        public const string Name = "Fast Impedance Spectroscopy";

        /// <summary>
        /// See <see cref="TechniqueInfo.ShortName"/>
        /// </summary>
        public const string ShortName = "FIS";

        /// <summary>
        /// See <see cref="TechniqueInfo.MethodID"/>
        /// </summary>
        public const string MethodID = "fis";

        /// <inheritdoc />
        public override string ToString() => FastImpedance.Name;

        /// <inheritdoc />
        public override string ToShortString() => FastImpedance.ShortName;

        /// <inheritdoc />
        public override string GetMethodID() => FastImpedance.MethodID;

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
            // Unsupported devices get this single error and nothing more, so base validation and
            // the interval and point checks never run on capabilities that cannot do fast
            // impedance.
            if (!capab.SupportsFastImpedance())
                return new List<MethodError>() { new MethodError("This device does not support FIS.", enumTechniqueParameter.None, true) };

            // The base list is extended in place, so errors from the shared impedance checks come
            // first and the fast impedance checks are added after them.
            List<MethodError> errors = base.Validate(capab, isVersusOCP);
            // The device minimum applies only to MethodScript devices. When that check fails, the
            // 50 ms advisory below is skipped, so at most one interval message comes from this
            // pair.
            if (capab is MethodScriptDeviceCapabilities msCapab && IntervalTime < msCapab.MinimumOfflineEISIntervalTime)
            {
                errors.Add(new MethodError(
                    $"Interval time exceeds device limit (minimum = {msCapab.MinimumOfflineEISIntervalTime} s )",
                    enumTechniqueParameter.IntervalTime,
                    true));
            }
            else if (IntervalTime > 0.05)
            {
                // The final false argument marks this as a warning rather than a blocking error.
                // Any interval above 0.05 s is allowed but slows the time series.
                errors.Add(new MethodError(
                    $"Interval time of more than 50 ms will significantly reduce the measurement speed.",
                    enumTechniqueParameter.IntervalTime,
                    false));
            }

            // This check runs even when the device minimum check above already failed, so a short
            // interval can yield two interval errors at once.
            if (IntervalTime < GetMinimumIntervalTime())
            {
                errors.Add(new MethodError(
                    $"Interval time is too short, it must be at least {GetMinimumIntervalTime()} s to allow for the spectroscopy measurement to be completed within the interval",
                    enumTechniqueParameter.IntervalTime,
                    true));
            }

            // Each point seems to take three slots of offline storage, so the limit is a third of
            // the device maximum, rounded down by integer division. For example, 30001 offline
            // points allow 10000 fast impedance points.
            int fisMaxPoints = capab.MaxOfflinePoints / 3;
            if (nPoints > fisMaxPoints)
            {
                // The message says the count is reduced, but this method only reports the error
                // and leaves nPoints unchanged.
                errors.Add(new MethodError(
                    $"Number of points ({nPoints}) exceeds device capability {fisMaxPoints}. Max number of points reduced to {fisMaxPoints}",
                    enumTechniqueParameter.None,
                    true));
            }

            // An empty list means the configuration passed every check.
            return errors;
        }

        /// <inheritdoc />
        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer? measBuff = null)
        {
            // The synchronous path only constructs the measurement object. Reading data is left to
            // the caller.
            return new FastImpedimetricMeasMS(c, this, muxChannel, measType, measBuff);
        }

        /// <inheritdoc />
        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer? measBuff = null, TaskBarrier? taskBarrier = null)
        {
            // The task barrier is passed only on the async path, so measurements started together
            // can be coordinated.
            var meas = new FastImpedimetricMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            // The measurement is continued before it is returned, so callers receive an object
            // that is already receiving data.
            await meas.ContinueMeasurementAsync();
            return meas;
        }

        /// <inheritdoc />
        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS? connMS = null)
        {
            // The technique object is passed in, so the script reflects the settings as they are
            // when it is built.
            return new MethodScriptFIS(this, capabilities, forEditor, connMS);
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

    /// <summary>
    /// An extension library with rules for FastImpedance capabilities. In order to allow other
    /// methods to use the fast impedance functionality they can use these rules to find out if 
    /// the connected device is supported.
    /// </summary>
    public static class FastImpedanceDeviceCapabilitiesExtensions
    {
        /// <summary>
        /// Checks whether the given capabilities can perform FastImpedance measurements.
        /// </summary>
        /// <param name="capabilities">The capabilities to check.</param>
        /// <returns>True if the deviceCapabilities are supported for FastImpedance measurements.</returns>
        public static bool SupportsFastImpedance(this DeviceCapabilities capabilities) => capabilities is DefaultCapabilities || (capabilities is MethodScriptDeviceCapabilities && capabilities.MaxOfflinePoints > 10000);
    }
}
