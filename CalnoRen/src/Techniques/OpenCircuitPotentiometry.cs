/*
 * Defines open circuit potentiometry, which records only the potential with zero applied current.
 * It starts with a 10 mA applied range and, unlike the fixed modes of other techniques, lets the
 * PGStat mode be set. SetCompatibleAppliedRangeSilent prefers the requested original range and
 * falls back to the supported range nearest to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    public class OpenCircuitPotentiometry : Potentiometry
    {
        public const string Name = "Open Circuit Potentiometry";
        public const string ShortName = "OCP";
        public const string MethodID = "ocp";

        /// <summary>
        /// The public setter is used here, so any bookkeeping in the base setter also applies to
        /// the 10 mA default.
        /// </summary>
        public OpenCircuitPotentiometry() => this.AppliedCurrentRange = new CurrentRange(CurrentRanges.cr10mA);

        /// <summary>
        /// Getting or Seting the PGstat mode of the technique.
        /// </summary>
        public override MethodScript.PGStatModes PGStatMode
        {
            get => this._pgStatMode;
            // SetField reports the change under the PGStatMode property name.
            set => this.SetField<MethodScript.PGStatModes>(ref this._pgStatMode, value, (System.Linq.Expressions.Expression<Func<MethodScript.PGStatModes>>)(() => this.PGStatMode));
        }

        public override string GetMethodID() => MethodID;

        public override string ToString() => "Open Circuit Potentiometry";

        public override string ToShortString() => "OCP";

        /// <summary>
        /// The applied current is fixed at zero, which matches an open-circuit measurement.
        /// </summary>
        public override float Current => 0.0f;

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            List<(string, bool, int, int)> valueTupleList = new List<(string, bool, int, int)>();
            // Only the potential variable is listed, because no current is recorded.
            valueTupleList.Add((parameters.PotentialVariable, true, 0, 0));
            return (IEnumerable<(string, bool, int, int)>)valueTupleList;
        }

        protected override void ToHex1(EncodedMethodV1 m)
        {
            base.ToHex1(m);
            // After the base encoding, the bipot current range is set to 0.
            m.SetInt16("Bipot Current Range", (ushort)0);
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null) => (MethodScript)new MethodScriptOCP((Method)this, capabilities, forEditor, connMS);

        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null) => (ActiveMeasurement)new OCPTimeMeasMS(c, (Method)this, muxChannel, measType, measBuff);

        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            OCPTimeMeasMS measurement = new OCPTimeMeasMS(c, (Method)this, muxChannel, measType, measBuff, taskBarrier);
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        /// <inheritdoc />
        public override void SetCompatibleAppliedRangeSilent(DeviceCapabilities capabilities)
        {
            // The stored original range is preferred; without one, the current applied range is
            // the candidate.
            CurrentRange Range = this.OriginalAppliedCurrentRange.HasValue ? new CurrentRange(this.OriginalAppliedCurrentRange.Value) : this.AppliedCurrentRange;
            // The candidate is kept if the device lists it among its supported ranges. Otherwise
            // the nearest supported range by Factor is used, and nothing changes when the list is
            // null or empty. For example, with no original range and an unsupported 10 mA range,
            // Nearest picks the replacement.
            if (this.OriginalAppliedCurrentRange.HasValue == false && capabilities.SupportedAppliedRanges != null && capabilities.SupportedAppliedRanges.Any<CurrentRange>((Func<CurrentRange, bool>)(a => a == this.AppliedCurrentRange)) || this.OriginalAppliedCurrentRange.HasValue && capabilities.SupportedAppliedRanges != null && capabilities.SupportedAppliedRanges.Any<CurrentRange>((Func<CurrentRange, bool>)(a => a == Range)))
                this.SetAppliedCurrentRangeSilent(Range);
            else if (capabilities.SupportedAppliedRanges != null && capabilities.SupportedAppliedRanges.Count > 0)
                this.SetAppliedCurrentRangeSilent(CurrentRange.Nearest((IEnumerable<CurrentRange>)capabilities.SupportedAppliedRanges, Range.Factor));
        }
    }
}
