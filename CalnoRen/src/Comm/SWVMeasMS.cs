/*
 * Square wave voltammetry measurement that, on top of the potential scan handling, records forward
 * and reverse currents when the device script reports them. TechniqueSpecificInit creates the two
 * current arrays and, if the method asks for it, live curves plotting them against the last
 * potential array. GetTechniqueSpecificPck fills the arrays for each package after the base class
 * has stored the current. GetTechniqueSpecificArrays hands them on together with the base arrays.
 */
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using System.Collections.Generic;
using System.Linq;

namespace CalnoRen.Comm
{

    /// <summary>
    /// Class for the Square Wave Voltammetry method
    /// </summary>
    public class SWVMeasMS : PotScanMeasMS
    {
        public SWVMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff) { }
        internal SWVMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, measBuff, barrier) { }

        /// <summary>
        /// Holds the forward current for each package; it stays null unless init found the forward
        /// current variable.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CalnoRen.Data.DataArrayCurrents _forwardCurrentArray;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CalnoRen.Data.DataArrayCurrents _reverseCurrentArray;
        /// <summary>
        /// Tech specific init
        /// </summary>
        /// <param name="channel"></param>
        protected override void TechniqueSpecificInit(int channel)
        {
            base.TechniqueSpecificInit(channel);

            // The arrays exist only when the method's MethodSCRIPT variables include the forward
            // current variable; otherwise both fields stay null and packages add nothing to them.
            if (this.Method.GetMSVariableNames(this.Conn.Capabilities as Devices.MethodScriptDeviceCapabilities).Contains(Parameters.ForwardCurrentVariable))
            {
                // Each array name is the localized name plus the channel suffix, lower-cased with
                // its spaces removed.
                var iForward = AddTitleSuffix(Language.AppStrings.SynthesizedNames["iForward"], channel).ToLower().Replace(" ", string.Empty);
                var iReverse = AddTitleSuffix(Language.AppStrings.SynthesizedNames["iReverse"], channel).ToLower().Replace(" ", string.Empty);

                var iForwardDataArray = new DataArrayCurrents(iForward, DataArrayType.ForwardCurrent);
                this._forwardCurrentArray = iForwardDataArray;
                DataSet.AddArray(DataArrayType.ForwardCurrent, iForwardDataArray, false);
                var iReverseDataArray = new DataArrayCurrents(iReverse, DataArrayType.ReverseCurrent);
                this._reverseCurrentArray = iReverseDataArray;
                DataSet.AddArray(DataArrayType.ReverseCurrent, iReverseDataArray, false);

                // Curves are added only when MeasureIForwardReverse is set, and the direct cast
                // needs the method to be a SquareWave.
                if (((SquareWave)this.Method).MeasureIForwardReverse)
                {
                    var iForwardTitle = AddTitleSuffix(this.Method.ToShortString() + Language.AppStrings.SynthesizedNames["iForward"], channel);
                    var iForwardCurve = new Curve(PotentialData.Last(), iForwardDataArray, iForwardTitle);
                    // With no mux the curve keeps its default mux channel, sequential mux uses
                    // LastMuxChannel, and any other mode uses the channel passed in.
                    iForwardCurve.MuxChannel = this.Method.MuxMethod == MuxMethod.None ? iForwardCurve.MuxChannel :
                        this.Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
                    this.AddCurve(iForwardCurve);
                    this.LiveCurves.Add(iForwardCurve);

                    var iReverseTitle = AddTitleSuffix(this.Method.ToShortString() + Language.AppStrings.SynthesizedNames["iReverse"], channel);
                    var iReverseCurve = new Curve(PotentialData.Last(), iReverseDataArray, iReverseTitle);
                    iReverseCurve.MuxChannel = this.Method.MuxMethod == MuxMethod.None ? iReverseCurve.MuxChannel :
                        this.Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
                    this.AddCurve(iReverseCurve);
                    this.LiveCurves.Add(iReverseCurve);
                }
            }
        }

        /// <summary>
        /// Get tech specific pck
        /// </summary>
        /// <param name="pcks"></param>
        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            // Base parsing runs first so that CurrentData[0] already holds this package's current
            // when it is read below.
            base.GetTechniqueSpecificPck(pcks);

            bool valueSet = this.ClientConnectionMS.ReadForwardCurrent(pcks, out CurrentReading forward, ReadingStatus.Unknown),
                reverseSet = this.ClientConnectionMS.ReadReverseCurrent(pcks, out CurrentReading reverse, ReadingStatus.Unknown);

            // When only the forward current is sent, the reverse current is derived as forward
            // minus the last stored current, keeping that reading's range and status. A forward of
            // 5 µA and a stored 3 µA give a reverse of 2 µA. If neither current is sent, nothing
            // is added.
            if (valueSet && !reverseSet)
            {
                // read the measured i and subtract the i value of the way pulse
                var tcur = (CurrentReading)this.CurrentData[0].Last();
                reverse = new CurrentReading(forward.Value - tcur.Value, tcur.CurrentRange,  tcur.ReadingStatus);

                this._reverseCurrentArray?.Add(reverse);
                this._forwardCurrentArray?.Add(forward);
            }
            else if (reverseSet)
            {
                this._reverseCurrentArray?.Add(reverse);
                this._forwardCurrentArray?.Add(forward);
            }
        }

        /// <inheritdoc/>
        protected override List<DataArray> GetTechniqueSpecificArrays()
        {
            var arrays = base.GetTechniqueSpecificArrays();
            // Both arrays are appended after the base arrays; they are null when init did not
            // create them.
            arrays.Add(this._forwardCurrentArray);
            arrays.Add(this._reverseCurrentArray);
            return arrays;
        }
    }
}
