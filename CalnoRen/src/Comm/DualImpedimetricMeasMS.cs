/*
 * Collects readings from a dual-channel impedance measurement and keeps a second impedance data
 * set next to the inherited _currentEISdata. Package text arrives through GetTechniqueSpecificPck,
 * and the inherited _receivingTDDvalues flag routes it one of two ways. Impedance packages become
 * one row in each data set. Time-domain packages go into aligned sine arrays, and GenericLoopEnded
 * turns those arrays into three sine curves. RecordDualEISMode decides the title prefix, the
 * reader for the second time-domain value and the type of the second sine array.
 * TechniqueSpecificInit has to run before any package is parsed, and GenericLoopStarted before
 * time-domain samples arrive, because those methods create the objects the parsers write into.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using System;
using System.Diagnostics;
using System.Numerics;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public class DualImpedimetricMeasMS : ImpedimetricMeasMS
    {
        /// <summary>
        /// Created in TechniqueSpecificInit and filled with the second impedance pair in
        /// GetTechniqueSpecificPck; it is registered for display after _currentEISdata.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EISData _secondEISdata;

        /// <summary>
        /// Chosen per mode in TechniqueSpecificInit; it returns null when the package lacks the
        /// second value, and ProcessDualEISTDData treats that null as a failed read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Func<string[], IDataValue> _getSecondTDData;

        /// <summary>
        /// Stays null unless GenericLoopStarted finds time-domain support, which is why
        /// GenericLoopEnded calls Finish on it with a null check.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataArray _sineArraySecond = null;

        public DualImpedimetricMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff)
            : base(conn, method, muxChannel, measType, measBuff)
        {
        }

        public DualImpedimetricMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff, TaskBarrier taskBarrier)
            : base(conn, method, muxChannel, measType, measBuff, taskBarrier)
        {
        }

        protected override void StartMeasurement(bool init, bool OCPDetermined)
        {
            // Without OCP the data sets are always added; with OCP they are added only after the
            // OCP is determined. For example, IsVersusOCP true and OCPDetermined false skips
            // adding them, but the base start below still runs.
            bool flag = !Method.IsVersusOCP || (Method.IsVersusOCP & OCPDetermined);
            if (flag)
            {
                AddEISdata(_currentEISdata, false);
                AddEISdata(_secondEISdata, false);
            }
            StartMeasurementBase(init, OCPDetermined);
        }

        protected override Task StartMeasurementAsync(bool init, bool OCPDetermined)
        {
            // Same gate as the synchronous start; the data sets are registered before the base
            // start task is created.
            bool flag = !Method.IsVersusOCP || (Method.IsVersusOCP & OCPDetermined);
            if (flag)
            {
                AddEISdata(_currentEISdata, false);
                AddEISdata(_secondEISdata, false);
            }
            Task startTask = StartMeasurementBaseAsync(init, OCPDetermined);
            return startTask;
        }

        public override void AddEISdataForGraphView()
        {
            // Re-registers both data sets for the graph view, in the same order as the start
            // methods.
            AddEISdata(_currentEISdata, false);
            AddEISdata(_secondEISdata, false);
        }

        protected override void GenericLoopStarted()
        {
            // The base setup runs first. Time-domain arrays are only considered for EIS, DUALEIS
            // or GEIS, and a null technique compares as the enum's default value.
            base.GenericLoopStarted();
            bool flag = _activeTechnique.GetValueOrDefault() == MethodScriptDeviceCapabilities.DeviceCapabilityCode.EIS || _activeTechnique.GetValueOrDefault() == MethodScriptDeviceCapabilities.DeviceCapabilityCode.DUALEIS || _activeTechnique.GetValueOrDefault() == MethodScriptDeviceCapabilities.DeviceCapabilityCode.GEIS;
            bool supportsTDD = false;
            if (flag)
            {
                ImpedimetricMethodBase impedimetricMethodBase = Method as ImpedimetricMethodBase;
                // The method must ask for time-domain display and the device must report
                // SupportsEISTDD; any other capabilities type leaves supportsTDD false.
                if (impedimetricMethodBase != null && impedimetricMethodBase.ShowTDDMS)
                {
                    MethodScriptDeviceCapabilities capabilities = Conn.Capabilities as MethodScriptDeviceCapabilities;
                    supportsTDD = capabilities != null && capabilities.SupportsEISTDD;
                }
            }
            if (supportsTDD)
            {
                DualEISModes recordDualEISMode = _eisMethod.RecordDualEISMode;
                DualEISModes dualEISModes = recordDualEISMode;
                // Bipot records a current as the second signal, while both sense-2 modes record a
                // potential; any other mode throws.
                switch (dualEISModes)
                {
                    case DualEISModes.Bipot:
                        _sineArraySecond = new DataArrayCurrents(StringTable.Get(-932514071), DataArrayType.Current);
                        break;
                    case DualEISModes.ReferenceVersusSense2:
                    case DualEISModes.SenseWorkingElectrodeVsSense2:
                        _sineArraySecond = new DataArrayPotentials(StringTable.Get(-932514055), DataArrayType.Potential);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        protected override void GenericLoopEnded(ref bool endOfCurveFound, ref bool doneParsing)
        {
            // If the loop delivered time-domain samples, the flag is cleared and curves are built;
            // a loop without them marks both the curve and the parsing as finished.
            bool receivingTDDvalues = _receivingTDDvalues;
            if (receivingTDDvalues)
            {
                _receivingTDDvalues = false;
                bool isOffline = IsOffline;
                if (isOffline)
                {
                }
                else
                {
                    // Each array is finished before it is wrapped in a curve.
                    _sineArrayTime?.Finish();
                    _sineArrayPotential?.Finish();
                    _sineArrayCurrent?.Finish();
                    _sineArraySecond?.Finish();
                    // _iFreq has already been advanced past the impedance row that preceded these
                    // samples, so the previous index is used, clamped at zero. For example, _iFreq
                    // 3 reads Freqs[2] and _iFreq 0 reads Freqs[0].
                    float num = (float)_eisMethod.Freqs[Math.Max(_iFreq - 1, 0)];
                    // All three curves share the time array, the frequency and _sineDuration. The
                    // combined event receives them in current, potential, second order.
                    SineCurve sineCurve = new SineCurve(null, _sineArrayTime, _sineArrayPotential, num, _sineDuration);
                    SineCurve sineCurve2 = new SineCurve(null, _sineArrayTime, _sineArrayCurrent, num, _sineDuration);
                    SineCurve sineCurve3 = new SineCurve(null, _sineArrayTime, _sineArraySecond, num, _sineDuration);
                    SetSineCurveVsXProperties(sineCurve);
                    SetSineCurveVsXProperties(sineCurve2);
                    SetSineCurveVsXProperties(sineCurve3);
                    OnNewSineECurve(sineCurve);
                    OnNewSineICurve(sineCurve2);
                    OnNewSineCurves(sineCurve2, sineCurve, sineCurve3);
                }
            }
            else
            {
                endOfCurveFound = true;
                doneParsing = true;
            }
        }

        protected override void TechniqueSpecificInit(int channel)
        {
            // The base initialisation runs first. The second data set mirrors the method's scan
            // type, frequency type and frequency list, with Fixed used as the scan type when
            // _eisMethod is null.
            base.TechniqueSpecificInit(channel);
            enumScanType scanType = ((_eisMethod != null) ? _eisMethod.ScanType : enumScanType.Fixed);
            enumFrequencyType freqType = ((_eisMethod == null) ? default(enumFrequencyType) : _eisMethod.FreqType);
            _secondEISdata = new EISData(scanType, freqType, false, _eisMethod.Freqs);
            // The OCP value is copied only for OCP-referenced methods whose OCP potential is a
            // number, not NaN.
            bool flag = _eisMethod.IsVersusOCP && !float.IsNaN(GetOcpPotential());
            if (flag)
            {
                _secondEISdata.SetOcpValue(GetOcpPotential());
            }
            string titlePrefix;
            DualEISModes recordDualEISMode = _eisMethod.RecordDualEISMode;
            DualEISModes dualEISModes = recordDualEISMode;
            // Each mode fixes both the title prefix and which package ID the time-domain reader
            // looks for.
            switch (dualEISModes)
            {
                case DualEISModes.Bipot:
                    titlePrefix = StringTable.Get(-932521102);
                    _getSecondTDData = GetBipotPotentialTDData;
                    break;
                case DualEISModes.ReferenceVersusSense2:
                    titlePrefix = StringTable.Get(-932521108);
                    _getSecondTDData = GetREVS2PotentialTDData;
                    break;
                case DualEISModes.SenseWorkingElectrodeVsSense2:
                    titlePrefix = StringTable.Get(-932521198);
                    _getSecondTDData = GetSVS2PotentialTDData;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The second set's title is the mode prefix followed by the title generated for the
            // method.
            string title = titlePrefix + EISData.GenerateTitle(Method as ImpedimetricMethodBase);
            _secondEISdata.Title = title;
        }

        protected void ProcessDualEISTDData(string[] pcks)
        {
            // Time-domain packages are ignored offline, so the sine arrays stay untouched.
            if (IsOffline)
            {
                return;
            }
            CurrentReading current;
            // The &= operator keeps all three reads running even after one fails; if any of them
            // fails, the whole package is rejected with an exception.
            bool flag = ClientConnectionMS.ReadCurrentById(pcks, out current, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.CURRENT_EIS_TDD, 1);
            VoltageReading currentPotential;
            flag &= ClientConnectionMS.ReadPotential2(pcks, out currentPotential, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_EIS_TDD, 1);
            IDataValue dataValue = _getSecondTDData(pcks);
            flag &= dataValue != null;
            if (!flag)
            {
                throw new Exception(StringTable.Get(-932521216));
            }
            // Time is the sample index divided by the sampling rate, with Count read before the
            // Add. At 1000 samples per second, with 5 samples already stored, this gives 0.005 s,
            // so the first sample sits at 0.
            GenericValue genericValue = new GenericValue(1.0 / _tddSamplingRate * _sineArrayTime.Count);
            // Each call appends once to every array, which keeps time, current, potential and
            // second value aligned by index.
            _sineArrayTime.Add(genericValue);
            _sineArrayCurrent.Add(current);
            _sineArrayPotential.Add(currentPotential);
            _sineArraySecond.Add(dataValue);
        }

        protected override Status GetACEquilibrationStatus(string[] pcks)
        {
            DualEISModes dualEISModes;
            double frequency, zReal, zImag, zReal2, zImag2;
            CurrentRange currentRange;
            ReadingStatus currentStatus;
            PotentialRange potentialRange;
            ReadingStatus potentialStatus;
            IRange range;
            ReadingStatus rangeStatus;
            double time, samplingRate;
            CurrentReading current;
            CurrentReading current2;
            IDataValue dataValue, dataValue2, dataValue3, dataValue4;
            // The full dual package is parsed, but only the mode, current2 and the second and
            // fourth values feed the status.
            ClientConnectionMS.ParseDualEisReadings(pcks, out dualEISModes, out frequency, out zReal, out zImag, out zReal2, out zImag2, out currentRange, out currentStatus, out potentialRange, out potentialStatus, out range, out rangeStatus, out time, out samplingRate, out current, out current2, out dataValue, out dataValue2, out dataValue3, out dataValue4, false);
            Status status;
            switch (dualEISModes)
            {
                // Bipot passes the fourth value as a current reading; the sense-2 modes pass a
                // default current instead.
                case DualEISModes.Bipot:
                    status = new Status((VoltageReading)dataValue2, current2, (CurrentReading)dataValue4, 0, 0.0, Status.EnumPretreatmentPhase.Equilibrating, ClientConnectionMS.Capabilities, null, double.NaN);
                    break;
                case DualEISModes.ReferenceVersusSense2:
                case DualEISModes.SenseWorkingElectrodeVsSense2:
                    status = new Status((VoltageReading)dataValue2, current2, default(CurrentReading), 0, 0.0, Status.EnumPretreatmentPhase.Equilibrating, ClientConnectionMS.Capabilities, null, double.NaN);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return status;
        }

        protected IDataValue GetBipotPotentialTDData(string[] pcks)
        {
            bool flag;
            CurrentReading current;
            IDataValue result;
            // Reads the BIPOT_EIS_TDD current from the package and returns null when it is
            // missing.
            flag = ClientConnectionMS.ReadCurrentById(pcks, out current, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.BIPOT_EIS_TDD, 1);
            if (!flag)
            {
                result = null;
            }
            else
            {
                IDataValue dataValue = current;
                result = dataValue;
            }

            return result;
        }

        protected IDataValue GetREVS2PotentialTDData(string[] pcks)
        {
            bool flag;
            VoltageReading currentPotential;
            IDataValue result;
            // Reads the REVSE2_EIS_TDD potential and returns null when it is missing.
            flag = ClientConnectionMS.ReadPotential2(pcks, out currentPotential, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.REVSE2_EIS_TDD, 1);
            if (!flag)
            {
                result = null;
            }
            else
            {
                IDataValue dataValue = currentPotential;
                result = dataValue;
            }

            return result;
        }

        protected IDataValue GetSVS2PotentialTDData(string[] pcks)
        {
            bool flag;
            VoltageReading currentPotential;
            IDataValue result;
            // Reads the SEVSE2_EIS_TDD potential and returns null when it is missing.
            flag = ClientConnectionMS.ReadPotential2(pcks, out currentPotential, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.SEVSE2_EIS_TDD, 1);
            if (!flag)
            {
                result = null;
            }
            else
            {
                IDataValue dataValue = currentPotential;
                result = dataValue;
            }

            return result;
        }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            // While time-domain values are expected, every package goes to the time-domain parser
            // and no impedance row is added.
            bool receivingTDDvalues = _receivingTDDvalues;
            if (receivingTDDvalues)
            {
                ProcessDualEISTDData(pcks);
                return;
            }
            DualEISModes dualEISModes;
            double frequency, zReal, zImag, zReal2, zImag2;
            CurrentRange currentRange;
            ReadingStatus currentStatus;
            PotentialRange potentialRange;
            ReadingStatus potentialStatus;
            IRange range;
            ReadingStatus rangeStatus;
            double time, samplingRate;
            CurrentReading current;
            CurrentReading current2;
            IDataValue dataValue, dataValue2, dataValue3, dataValue4;
            ClientConnectionMS.ParseDualEisReadings(pcks, out dualEISModes, out frequency, out zReal, out zImag, out zReal2, out zImag2, out currentRange, out currentStatus, out potentialRange, out potentialStatus, out range, out rangeStatus, out time, out samplingRate, out current, out current2, out dataValue, out dataValue2, out dataValue3, out dataValue4, false);
            // The sampling rate and one sine period are kept for the time-domain samples that
            // follow. For example, 100 Hz gives _sineDuration 0.01 s.
            _tddSamplingRate = samplingRate;
            _sineDuration = 1.0 / frequency;
            switch (dualEISModes)
            {
                case DualEISModes.Bipot:
                    // Bipot impedance packages are not parsed here and raise
                    // NotSupportedException.
                    throw new NotSupportedException();
                case DualEISModes.ReferenceVersusSense2:
                case DualEISModes.SenseWorkingElectrodeVsSense2:
                    {
                        // A NaN time in the package falls back to _startTime.
                        double lastIterationStartTime = double.IsNaN(time) ? _startTime : time;
                        _lastIterationStartTime = lastIterationStartTime;
                        IDataValue dcValue = new VoltageReading(_edc, potentialStatus, potentialRange, TimingStatus.Unknown);
                        _DC = dcValue;
                        Complex complex = new Complex(zReal, zImag);
                        // The phase is converted from radians to degrees; for example, zReal 1 and
                        // zImag -1 give -45°. The first set takes the second and first values, in
                        // that order.
                        _currentEISdata.AddRow(_iFreq, lastIterationStartTime, dcValue, frequency, current2, current, zReal, zImag, complex.Phase / Math.PI * 180.0, dataValue2, dataValue);

                        // The second row repeats the time and DC values and shares the frequency
                        // index and both currents; only the impedance pair and the third and
                        // fourth values differ.
                        double lastIterationStartTime2 = double.IsNaN(time) ? _startTime : time;
                        _lastIterationStartTime = lastIterationStartTime2;
                        IDataValue dcValue2 = new VoltageReading(_edc, potentialStatus, potentialRange, TimingStatus.Unknown);
                        _DC = dcValue2;
                        Complex complex2 = new Complex(zReal2, zImag2);
                        _secondEISdata.AddRow(_iFreq, lastIterationStartTime2, dcValue2, frequency, current2, current, zReal2, zImag2, complex2.Phase / Math.PI * 180.0, dataValue4, dataValue3);
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The frequency index advances only when the frequency type is not the enum's default
            // value; otherwise every row keeps the same index.
            if (_eisMethod.FreqType != default(enumFrequencyType))
            {
                _iFreq++;
            }
        }
    }
}
