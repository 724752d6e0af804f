/*
 * Defines a fast cyclic voltammetry technique on top of the cyclic voltammetry base, with its own
 * defaults, duration estimate and parameter checks. Validate collects errors from several
 * independent checks, then appends those from ValidateBase. For MethodScript devices,
 * FastCyclicVoltammetry builds a MethodScriptFCV script and an FCVMeasMS receiver; device storage
 * is offered only to those devices. ValidateMaxSamplingRate adds a separate check of the point
 * rate against the device's offline interval limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalnoRen.Devices;
using CalnoRen.Comm;
using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    public class FastCyclicVoltammetry : CyclicVoltammetry
    {
        /// <summary>Name of the Technique</summary>
        public override string ToString() { return StringTable.Get(-932553074); }

        /// <summary>Short name of the Technique</summary>
        public override string ToShortString() { return StringTable.Get(-932553048); }

        /// <summary>
        /// Name of the Technique
        /// </summary>
        public const string Name = "Fast Cyclic Voltammetry";

        /// <summary>
        /// Get Method ID
        /// </summary>
        public override string GetMethodID() { return StringTable.Get(-932530384); }
        /// <summary>
        /// Get Method ID
        /// </summary>
        public const string MethodID = "fcv";

        /// <summary>Indices of the versus-OCP parameters, as in <see cref="CyclicVoltammetry"/>.</summary>
        private enum OCPIndexParameters
        {
            /// <summary>
            /// These values are passed to OCPUseIndexedPar to ask whether that potential should use
            /// its versus-OCP value.
            /// </summary>
            Vtx1 = 0,
            Vtx2 = 1,
            begin = 2,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FastCyclicVoltammetry()
            : base()
        {
            // With these defaults, each step takes StepPotential / Scanrate = 0.01 / 500 = 0.00002
            // time units, which is what makes the sweep fast.
            Scanrate = (float)500.0;
            StepPotential = (float)0.01;
            // The range starts fixed at a single setting; Validate rejects any ranging whose
            // minimum and maximum differ.
            Ranging = new FixedCurrentRange(new CurrentRange(CurrentRanges.cr1uA), null);
            RangingPotential = new FixedPotentialRange();
        }

        /// <summary>
        /// Gets the minimum measurement duration from the parameters of the method.
        /// </summary>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {

            // The maximum OCP time is used, so the estimate assumes the OCP stage runs to its full
            // limit.
            float t_ocp = (IsVersusOCP) ? OCPMaxOCPTime : 0;

            int nPoints = GetRealNPoints(capab);
            float intervalTime = GetIntervalTime(capab);

            // On MethodScript devices the count is (nPoints - 1) per scan plus one. For example,
            // with nPoints 101, nScans 2 and nAvgScans 1 it gives 201, against 202 for other
            // devices.
            int nTotalPoints = (capab is MethodScriptDeviceCapabilities)
                ? (nPoints - 1) * (nScans * nAvgScans) + 1
                : nPoints * (nScans * nAvgScans);

            // Each equilibration scan adds a full nPoints intervals but is not counted in
            // nTotalPoints.
            float result = PretreatmentDuration + t_ocp + nTotalPoints * intervalTime + nPoints * intervalTime * nEqScans;

            return result;
        }

        /// <summary>Method for validating the parameters which have been set and to tell which ones are invalid.<para/>Parameters which are invalid or outside of optimal range are returned as MethodError.</summary>
        /// <param name="capab"></param>
        /// <param name="isVersusOCP"></param>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            List<MethodError> errorList = new List<MethodError>();

            // Validation also sets BlankType as a side effect, so a blank is always a separate
            // measurement for this technique.
            BlankType = enumBlankType.SeperateMeasurement;

            if (Ranging.MinimumCurrentRange != Ranging.MaximumCurrentRange)
            {
                errorList.Add(new MethodError(StringTable.Get(-932553050), enumTechniqueParameter.None, true));
            }

            // The scan-rate, step and range limits shared with linear sweeps are checked first,
            // into the same list.
            LinearSweep.ValidateScanLimits(errorList, capab, this, StepPotential, Scanrate, Ranging);

            //Valid settings
            var beginPotential = IsVersusOCP && OCPUseIndexedPar((int)OCPIndexParameters.begin) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            // Each potential falls back to its plain value when not versus OCP, when its index is
            // not flagged, or when the versus-OCP value is NaN.
            var vtx1 = IsVersusOCP && OCPUseIndexedPar((int)OCPIndexParameters.Vtx1) && !float.IsNaN(VersusOCPVtx1Potential) ? VersusOCPVtx1Potential : Vtx1Potential;
            var vtx2 = IsVersusOCP && OCPUseIndexedPar((int)OCPIndexParameters.Vtx2) && !float.IsNaN(VersusOCPVtx2Potential) ? VersusOCPVtx2Potential : Vtx2Potential;
            // The begin potential may equal either vertex or lie between them; strictly beyond
            // both vertices on the same side is an error.
            if ((beginPotential < vtx1 && beginPotential < vtx2)
                || (beginPotential > vtx1 && beginPotential > vtx2))
            { errorList.Add(new MethodError(StringTable.Get(-932551552), enumTechniqueParameter.BeginPotential, true)); }

            //Check for fast sampling.
            if (!IsFastMeasurement(capab))
            {
                // The message shows the device's maximum online rate as 1 / MinOnlineIntervalTime
                // rounded to 5 decimals, and the last argument is false only for
                // EmStat4CommonCapabilities.
                errorList.Add(new MethodError(
                    string.Format(StringTable.Get(-932553373), 1.0 / Math.Round(capab.MinOnlineIntervalTime, 5)),
                    enumTechniqueParameter.None,
                    !(capab is EmStat4CommonCapabilities)));
            }

            if (nScans < 1)
                errorList.Add(new MethodError(StringTable.Get(-932553917), enumTechniqueParameter.nScans, true));

            if (nAvgScans < 1)
                errorList.Add(new MethodError(StringTable.Get(-932553976), enumTechniqueParameter.nAvgScans, true));

            // With the defaults, stepTime is 0.00002 and minSampleTime is 0.000005.
            float stepTime = StepPotential / Scanrate;
            float minSampleTime = stepTime / 4f;

            if (ExtraValueMsk != ExtraValueMask.None)
            {
                minSampleTime = stepTime / 4f;
            }

            // With the defaults and no extra values, pointinterval is 0.000015. With extra values
            // enabled, it is stepTime minus four quarters of stepTime, which is zero.
            double pointinterval = stepTime - minSampleTime;
            if (ExtraValueMsk != ExtraValueMask.None)
            {
                pointinterval = stepTime - 4f * minSampleTime;
            }

            // Only CalnoRenCapabilities devices limit the scan count to 5 when points are 0.010 or
            // less apart.
            if (pointinterval <= 0.010 && nScans > 5 && (capab is CalnoRenCapabilities))
            {
                // Both the defaults and the extra-value case fall under 0.010, so on these devices
                // more than 5 scans is flagged.
                errorList.Add(new MethodError(StringTable.Get(-932553274), enumTechniqueParameter.nScans, true));
            }

            // Both scan counts are capped at 255 separately from the lower bound of 1 checked
            // above.
            if (nScans > 255)
                errorList.Add(new MethodError(StringTable.Get(-932553329), enumTechniqueParameter.nScans, true));

            if (nAvgScans > 255)
                errorList.Add(new MethodError(StringTable.Get(-932553306), enumTechniqueParameter.nAvgScans, true));


            // This check is against the device type value rather than the capabilities class, and
            // it adds these two errors with a false flag.
            if (capab.DeviceType == enumDeviceType.CalnoRen)
            {
                if (nAvgScans > 1)
                    errorList.Add(new MethodError(string.Format(StringTable.Get(-932553698), capab), enumTechniqueParameter.nAvgScans, false));

                if (nEqScans > 0)
                    errorList.Add(new MethodError(string.Format(StringTable.Get(-932553508), capab), enumTechniqueParameter.nEqScans, false));
            }

            if (capab is MethodScriptDeviceCapabilities)
            {
                // This is the total number of points across all scans; averaging and equilibration
                // scans are not included.
                var nPoints = GetRealNPoints(capab) * nScans;

                if (ExtraValueMsk != ExtraValueMask.None)
                {
                    // Each enabled flag name is parsed back into a single ExtraValueMask value so
                    // it can be tested on its own.
                    var extraValuesEnabled = Enum<ExtraValueMask>.GetFlagNames(ExtraValueMsk).Select(x => (ExtraValueMask)Enum.Parse(typeof(ExtraValueMask), x));
                    // Only flags that the device lists for this method ID count. A device without
                    // an entry for "fcv" gives zero.
                    var numberOfValues = extraValuesEnabled.Count(x => capab.GetExtraValueMasks().ContainsKey(GetMethodID()) && (capab.GetExtraValueMasks()[GetMethodID()] & x) > 0);
                    // Each point stores two values plus one per counted extra value. For example,
                    // 1000 points with one extra value need 3000 slots.
                    if (nPoints * (2 + numberOfValues) > capab.MaxOfflinePoints)
                    {
                        errorList.Add(new MethodError(string.Format(StringTable.Get(-932553578), capab.MaxOfflinePoints, nScans, 2 + numberOfValues, GetRealNPoints(capab), (2 + numberOfValues) * nPoints), enumTechniqueParameter.None, true));
                    }
                    else if (numberOfValues == 0 && nPoints * 2 > capab.MaxOfflinePoints)
                    {
                        errorList.Add(new MethodError(string.Format(StringTable.Get(-932555979), capab.MaxOfflinePoints, nScans, GetRealNPoints(capab), 2 * nPoints), enumTechniqueParameter.None, true));
                    }
                }
                else if (nPoints * 2 > capab.MaxOfflinePoints)
                {
                    // Without extra values, each point takes two stored values.
                    errorList.Add(new MethodError(string.Format(StringTable.Get(-932555979), capab.MaxOfflinePoints, nScans, GetRealNPoints(capab), 2 * nPoints), enumTechniqueParameter.None, true));
                }
            }
            // Base validation results are appended after this technique's own errors.
            errorList.AddRange(ValidateBase(capab, isVersusOCP));

            return errorList;
        }


        /// <summary>Returns true if this method can be stored on the device.</summary>
        /// <param name="deviceCapabilities">Device capabilities</param>
        public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities)
        {
            // Only MethodScript devices can store this method.
            return (deviceCapabilities is MethodScriptDeviceCapabilities);
        }

        /// <summary>
        /// Returns the script used for the method
        /// </summary>
        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            return new MethodScriptFCV(this, capabilities, forEditor, connMS);
        }

        /// <summary>
        /// Creates a new FCVMeasMS and receives the data.
        /// </summary>
        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
        {
            // The receiver is constructed and returned without being awaited here.
            return new FCVMeasMS(c, this, muxChannel, measType, measBuff);
        }

        /// <summary>
        /// Creates a new FCVMeasMS and receives the data.
        /// </summary>
        public async override Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var meas = new FCVMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            // The measurement task is awaited, so the returned measurement has already finished
            // running.
            await meas.RunMeasurementTaskAsync();
            return meas;
        }

        /// <summary>
        /// Validate the maximum sampling rate when running this method.
        /// </summary>
        /// <param name="msCapab">DeviceCapabilities</param>
        /// <param name="isVersusOCPStep">True if running versus OCP</param>
        protected override IEnumerable<MethodError> ValidateMaxSamplingRate(MethodScriptDeviceCapabilities msCapab, bool isVersusOCPStep)
        {
            List<MethodError> errorList = new List<MethodError>();

            // If MinOfflineIntervalTime is 0.001, the limit is 1000 points per second.
            var maxSamplingRate = 1.0f / msCapab.MinOfflineIntervalTime;  //points per second
            var pointsPerSec = GetPointsPerSecond(null);

            // The 0.001 margin keeps a rate that matches the limit exactly, apart from float
            // rounding, from being flagged.
            if (pointsPerSec > maxSamplingRate + 0.001f)
            {
                // The limit in the message is rounded to a whole number, with halves rounded away
                // from zero, and the shared data-rate or bandwidth text is appended.
                errorList.Add(new MethodError($"{string.Format(StringTable.Get(-932552962), (int)Math.Round(maxSamplingRate, 0, MidpointRounding.AwayFromZero))}{MSMaxDataRateOrBandwidthErrorMessage}", enumTechniqueParameter.None, true));
            }

            return errorList;
        }
    }
}
