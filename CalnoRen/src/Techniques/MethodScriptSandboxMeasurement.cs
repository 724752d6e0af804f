/*
 * Turns the packet lines that a device sends back for a user-written MethodScript into data
 * arrays, curves and impedance plottables. Start or StartAsync sends the script and sets output
 * options, then the base class parses the incoming data and calls back into the overrides here.
 * Each technique start, generic loop start or voltammetry iteration start opens a nested section.
 * Each loop end, iteration end or read of PlottableFinished closes the innermost section, so the
 * three per-section dictionaries and dataActiveIndex together behave like a stack keyed by depth.
 * Within the open section, GetTechniqueSpecificPck sends EIS readings to EISData rows. It sends
 * every other packet, by its position in the line, to a DataArray that is created the first time
 * that position appears.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    public class MethodScriptSandboxMeasurement : CommMeasurementMS
    {
        /// <summary>
        /// Inclusive bounds of the packet ids that IsNonEISPck treats as EIS readings. An id from
        /// 20 to 43, or the cell frequency id, is dropped when a line is recombined after an EIS
        /// row.
        /// </summary>
        private const int FirstEISPckID = 20;
        private const int LastEISPckID = 43;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<DataArray> ms_listDataArraysTechnqSpecific = new List<DataArray>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<int, Dictionary<int, DataArray>> ms_dataArrayCache = new Dictionary<int, Dictionary<int, DataArray>>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CalnoRen.Plottables.EISData eisdata = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CalnoRen.Plottables.EISData eisdata2 = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<int, Dictionary<string, int>> ms_dataArrayCount = new Dictionary<int, Dictionary<string, int>>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<int, MethodScriptDeviceCapabilities.DeviceCapabilityCode> ms_dataActiveCodeCache = new Dictionary<int, MethodScriptDeviceCapabilities.DeviceCapabilityCode>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int measurementCount = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dataActiveIndex = 0;

        internal MethodScriptSandboxMeasurement(ClientConnection conn, Method method, int sampleIndex, MeasType measType, Comm.Buffer DATABytes) : base(conn, method, sampleIndex, measType, DATABytes, false) { }
        internal MethodScriptSandboxMeasurement(ClientConnection conn, Method method, int sampleIndex, MeasType measType, Comm.Buffer DATABytes, TaskBarrier barrier) : base(conn, method, sampleIndex, measType, false, DATABytes, barrier) { }


        /// <summary>
        /// Yields null when Method is not a MethodScriptSandbox; the unit overrides for codes 41 to
        /// 4d read it without a null check.
        /// </summary>
        private MethodScriptSandbox getMethodscripSandbox()
        {
            return Method as MethodScriptSandbox;
        }

        /// <summary>
        /// Seeds the dictionaries for the current depth, normally 0. The ContainsKey guards make
        /// repeated calls harmless, whereas NewLoopSection uses Add and would throw on an existing
        /// depth.
        /// </summary>
        protected override void TechniqueSpecificInit(int channel)
        {
            if (!ms_dataArrayCache.ContainsKey(dataActiveIndex))
                ms_dataArrayCache.Add(dataActiveIndex, new Dictionary<int, DataArray>());

            if (!ms_dataArrayCount.ContainsKey(dataActiveIndex))
                ms_dataArrayCount.Add(dataActiveIndex, new Dictionary<string, int>());
        }

        public override void Start()
        {
            // The script is built for the connection's capabilities; the cast yields null if the
            // capabilities are not the MethodScript kind.
            MethodScript mstosend = Method.ToMethodScript((Conn.Capabilities as MethodScriptDeviceCapabilities), false, ClientConnectionMS);

            StringBuilder script = new StringBuilder();
            script.Append(mstosend.ToString());

            string execute = script.ToString();

            // The script text is fully built before the barrier, and every write to the connection
            // happens after it.
            if (TaskBarrier != null)
                TaskBarrier.SignalAwait();

            // Only the first match in the whole script is inspected for the exec setting.
            var execregexp = new Regex(@"exec=(sample|endsess)", RegexOptions.Singleline);

            var matches = execregexp.Matches(execute);

            Group grpexecuted = (matches.Count > 0 ? matches[0].Groups["exec"] : null);

            // Without an exec setting, or when it asks for endsess, the script text is written as
            // is and no output formatting is negotiated.
            if (grpexecuted == null || !grpexecuted.Success || grpexecuted.Value.StartsWith("endsess"))
            {
                //want to abort or reset
                Conn.WriteMessage(execute);
            }
            else
            {
                string execval = grpexecuted.Value;
                // If the formatting command fails, Start returns before ProcessCommandFeedback,
                // the obsmethod event and GeneralInit, so the measurement is never initialised.
                if (!ClientConnectionMS.SetOuputFormattingMethodscript(execval))
                    return;

                grpexecuted = matches[0].Groups["sr"];
                if (grpexecuted.Success)
                {
                    // A failed sample rate request is only reported as an unknown-bytes event with
                    // the text sr; the start goes on.
                    if (!ClientConnectionMS.EnableSampleRate())
                        Conn.GenerateUnknownBytesPckEvent(@"sr");
                }

                grpexecuted = matches[0].Groups["batt"];
                if (grpexecuted.Success)
                    ClientConnectionMS.EnableBatteryLevel();
            }

            ProcessCommandFeedback();

            // Reports the method's string form through the unknown-bytes event before the general
            // initialisation runs.
            Conn.GenerateUnknownBytesPckEvent(string.Format("obsmethod={0}", Method));

            GeneralInit();
        }

        /// <summary>
        /// Same steps as Start with awaited connection calls; changes to either must be mirrored in
        /// the other.
        /// </summary>
        public async override Task StartAsync()
        {
            var mstosend = Method.ToMethodScript((Conn.Capabilities as MethodScriptDeviceCapabilities), false, ClientConnectionMS);

            StringBuilder script = new StringBuilder(); 
            script.Append(mstosend.ToString());

            string execute = script.ToString();

            if (TaskBarrier != null)
                TaskBarrier.SignalAwait();

            var execregexp = new Regex(@"exec=(sample|endsess)", RegexOptions.Singleline);

            var matches = execregexp.Matches(execute);

            Group grpexecuted = (matches.Count > 0 ? matches[0].Groups["exec"] : null);

            if (grpexecuted == null || !grpexecuted.Success || grpexecuted.Value.StartsWith("endsess"))
            {
                //want to abort or reset
                await Conn.WriteMessageAsync(execute);
            }
            else
            {
                string execval = grpexecuted.Value;
                if (!await ClientConnectionMS.SetOuputFormattingMethodscriptAsync(execval))
                    return;

                grpexecuted = matches[0].Groups["sr"];
                if (grpexecuted.Success)
                {
                    if(!await ClientConnectionMS.EnableSampleRateAsync())
                        Conn.GenerateUnknownBytesPckEvent(@"sr");
                }

                grpexecuted = matches[0].Groups["batt"];
                if (grpexecuted.Success)
                    await ClientConnectionMS.EnableBatteryLevelAsync();
            }

            ProcessCommandFeedback();

            Conn.GenerateUnknownBytesPckEvent(string.Format("obsmethod={0}", Method));

            await GeneralInitAsync();
        }

        public override void Abort()
        {
            // Sends abort and waits for any reply line. tries reaches 6 before the condition
            // fails, so at most six abort commands go out, e.g. six empty reads give sends at
            // tries 0 to 5.
            bool aborted = false;
            int tries = 0;

            do
            {
                // send abort
                Conn.SendCommand("abort");

                // check abort response
                aborted = !string.IsNullOrEmpty(Conn.ReadLine('\n', 20, false, null));

                tries++;
            } while (!aborted && tries <= 5);

            // The base abort runs whether or not the device ever replied.
            base.Abort();
        }

        /// <summary>
        /// Async twin of Abort with the same six-attempt limit.
        /// </summary>
        public override async Task AbortAsync()
        {
            bool aborted = false;
            int tries = 0;

            do
            {
                // send abort
                await Conn.SendCommandAsync("abort");

                // check abort response
                aborted = !string.IsNullOrEmpty(await Conn.ReadLineAsync('\n', 20, false, null));

                tries++;
            } while (!aborted && tries <= 5);

            await base.AbortAsync();
        }

        public override void ProcessData()
        {
            // Once pretreatment is done, MeasuringStarted is called on every ProcessData pass; its
            // own flag makes only the first call reach the base.
            if (IsPretreatmentDone)
                MeasuringStarted();
            
            base.ProcessData();
        }

        protected override void MeasuringStarted()
        {
            // Guards the base notification so it fires once per measurement, however many data
            // passes follow.
            if (!measureStarted)
            {
                measureStarted = true;
                base.MeasuringStarted();
            }
        }

        /// <summary>
        /// A technique start from the script opens a section tagged with that technique, which
        /// selects the EIS or dual-EIS parsing in GetTechniqueSpecificPck.
        /// </summary>
        internal override void TechniqueStarted(MethodScriptDeviceCapabilities.DeviceCapabilityCode technique)
        {
            NewLoopSection(technique);
        }

        public override async Task ProcessDataAsync()
        {
            if (IsPretreatmentDone)
                await MeasuringStartedAsync();

            await base.ProcessDataAsync();
        }

        /// <summary>
        /// Returns the base task only on the first call; later calls get an already completed task.
        /// </summary>
        protected override Task MeasuringStartedAsync()
        {
            if (!measureStarted)
            {
                measureStarted = true;
               return  base.MeasuringStartedAsync();
            }
            else
                return Task.CompletedTask;
        }

        /// <summary>
        /// Synchronous work only, so a completed task is returned.
        /// </summary>
        internal override Task TechniqueStartedAsync(MethodScriptDeviceCapabilities.DeviceCapabilityCode technique)
        {
            NewLoopSection(technique);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reading this property closes the innermost section as a side effect, so each read must
        /// match one opened section.
        /// </summary>
        protected override bool PlottableFinished
        {
            get
            {
                EndLoopSection();
                return true;
            }
        }

        /// <summary>
        /// Loop sections are tagged Unknown, so their packets always take the generic per-position
        /// path, and curve titles use the text for Unknown.
        /// </summary>
        protected override void GenericLoopStarted()
        {
            NewLoopSection(MethodScriptDeviceCapabilities.DeviceCapabilityCode.Unknown);
        }

        protected override void CyclicVoltammetryIterationStarted()
        {
            NewLoopSection(MethodScriptDeviceCapabilities.DeviceCapabilityCode.Unknown);
        }

        /// <summary>
        /// The ref flags are left unchanged; only the section is closed.
        /// </summary>
        protected override void GenericLoopEnded(ref bool endOfCurveFound, ref bool doneParsing)
        {
            EndLoopSection();
        }

        protected override void CyclicVoltammetryIterationEnded(ref bool endOfCurveFound, ref bool doneParsing)
        {
            EndLoopSection();
        }

        /// <summary>
        /// Opens a section one level deeper. For example, with depth 1 and count 3, the new section
        /// gets depth 2 and count 4.
        /// </summary>
        private void NewLoopSection(MethodScriptDeviceCapabilities.DeviceCapabilityCode type)
        {
            measurementCount++;

            dataActiveIndex++;

            // Add throws if the depth already has an entry, so each EndLoopSection must remove
            // what the matching NewLoopSection added.
            ms_dataActiveCodeCache.Add(dataActiveIndex, type);

            ms_dataArrayCache.Add(dataActiveIndex, new Dictionary<int, DataArray>());
            ms_dataArrayCount.Add(dataActiveIndex, new Dictionary<string, int>());
        }

        /// <summary>
        /// Needs an open section: at depth 0 the code lookup throws KeyNotFoundException.
        /// </summary>
        private void EndLoopSection()
        {
            MethodScriptDeviceCapabilities.DeviceCapabilityCode type = ms_dataActiveCodeCache[dataActiveIndex];

            ms_dataActiveCodeCache.Remove(dataActiveIndex);
            ms_dataArrayCache.Remove(dataActiveIndex);
            ms_dataArrayCount.Remove(dataActiveIndex);
            dataActiveIndex--;

            // Ending an impedance section tells the plottables to compute impedance and phase,
            // then drops them so a later EIS section gets new ones.
            if (type == MethodScriptDeviceCapabilities.DeviceCapabilityCode.EIS || type == MethodScriptDeviceCapabilities.DeviceCapabilityCode.GEIS || type == MethodScriptDeviceCapabilities.DeviceCapabilityCode.DUALEIS)
            {
                eisdata?.SetCalcImpedancePhase(true);
                eisdata = null;
                eisdata2?.SetCalcImpedancePhase(true);
                eisdata2 = null;
            }
        }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
		    // Packets that arrive while no section is open are discarded.
		    if (dataActiveIndex == 0)
                return;

            // A parse failure in either EIS branch falls through, and all packets are then handled
            // by the per-position loop below.
            if (ms_dataActiveCodeCache[dataActiveIndex]== MethodScriptDeviceCapabilities.DeviceCapabilityCode.EIS || ms_dataActiveCodeCache[dataActiveIndex] == MethodScriptDeviceCapabilities.DeviceCapabilityCode.GEIS)
            {
                // The boolean passed last stays false, as in the dual-EIS call. Its meaning is
                // decided by ParseEisReadings (summaryPackage).
                if (ClientConnectionMS.ParseEisReadings(pcks, out var appliedPot, out var re, out var im, out _, out var speedStatus, out var potRange, out _, out _, out _, out var dcCur, out var cur, out var iac, out var vac, false))
                {
                    // The third argument is true only for GEIS, set at creation and not changed by
                    // later rows.
                    if (eisdata == null)
                    {
                        eisdata = new CalnoRen.Plottables.EISData(CalnoRen.Techniques.Impedance.enumScanType.Fixed, CalnoRen.Techniques.Impedance.enumFrequencyType.Scan, ms_dataActiveCodeCache[dataActiveIndex] == MethodScriptDeviceCapabilities.DeviceCapabilityCode.GEIS);
                        AddEISdata(eisdata, false);
                    }
                    var data = eisdata;

                    int scanindex = -1;
                    double frequency = 0;

                    IDataValue ac;
                    // For GEIS the AC value is the parsed current; for EIS it is the AC voltage,
                    // wrapped with the parsed status and range when it is not already a
                    // VoltageReading.
                    if (ms_dataActiveCodeCache[dataActiveIndex] != MethodScriptDeviceCapabilities.DeviceCapabilityCode.EIS)
                        ac = new CurrentReading(cur.ValueInRange, cur.CurrentRange, cur.ReadingStatus, cur.TimingStatus);
                    else
                    {
                        if (vac is VoltageReading)
                            ac = vac;
                        else
                        {
                            ac = new VoltageReading(vac.Value, speedStatus, potRange, TimingStatus.Unknown);
                        }
                    }

                    // Phase in degrees from the complex impedance: re 1, im -1 gives a phase of
                    // -pi/4 and so -45.
                    var w = new Complex(re, im);
                    data.AddRow(scanindex, frequency, ac, appliedPot, cur, dcCur, re, im, w.Phase / System.Math.PI * 180.0, vac, iac);

                    // If the line holds only EIS packets, the method ends here. Otherwise pcks is
                    // replaced by the cell frequency plus the remaining packets, which go through
                    // the loop below.
                    if (!OutputCombinedEIS(ref pcks))
                        return;
                }
            }
            else if (ms_dataActiveCodeCache[dataActiveIndex] == MethodScriptDeviceCapabilities.DeviceCapabilityCode.DUALEIS)
            {
                if (ClientConnectionMS.ParseDualEisReadings(pcks, out var mode, out var appliedPot, out var re, out var im, out var re2, out var im2, out _, out var vacStatus, out var potRange, out _, out _, out _, out _, out _, out var dcCur, out var cur, out var iac, out var vac, out var dcCur2, out var cur2, false))
                {
                    // Both plottables are created together on the first parsed reading. A mode
                    // outside the three listed leaves eisdata2 with its default title.
                    if (eisdata == null && eisdata2 == null)
                    {
                        eisdata = new CalnoRen.Plottables.EISData(CalnoRen.Techniques.Impedance.enumScanType.Fixed, CalnoRen.Techniques.Impedance.enumFrequencyType.Scan);
                        AddEISdata(eisdata, false);
                        eisdata2 = new CalnoRen.Plottables.EISData(CalnoRen.Techniques.Impedance.enumScanType.Fixed, CalnoRen.Techniques.Impedance.enumFrequencyType.Scan);
                        switch (mode)
                        {
                            case CalnoRen.Techniques.Impedance.DualEISModes.Bipot:
                                eisdata2.Title = "EIS RE-WE";
                                break;
                            case CalnoRen.Techniques.Impedance.DualEISModes.ReferenceVersusSense2:
                                eisdata2.Title = "EIS RE-Sense2";
                                break;
                            case CalnoRen.Techniques.Impedance.DualEISModes.SenseWorkingElectrodeVsSense2:
                                eisdata2.Title = "EIS WE-Sense2";
                                break;
                        }
                        AddEISdata(eisdata2, false);
                    }
                    var data = eisdata;

                    int scanindex = -1;
                    double frequency = 0;

                    IDataValue ac;
                    if (vac is VoltageReading)
                        ac = vac;
                    else
                        ac = new VoltageReading(vac.Value, vacStatus, potRange, TimingStatus.Unknown);

                    var w = new Complex(re, im);
                    // The primary row uses the first impedance pair; the second pair goes to
                    // eisdata2 below.
                    data.AddRow(scanindex, frequency, ac, appliedPot, cur, dcCur, re, im, w.Phase / System.Math.PI * 180.0, vac, iac);

                    var w2 = new Complex(re2, im2);
                    // Bipot rows use the second current readings as their currents. The two sense
                    // modes keep the first currents and pass the second ones in the last two slots
                    // instead of the AC voltage and current.
                    switch (mode)
                    {
                        case CalnoRen.Techniques.Impedance.DualEISModes.Bipot:
                            var data2 = eisdata2;
                            data2.AddRow(scanindex, frequency, ac, appliedPot, (CurrentReading)cur2, (CurrentReading)dcCur2, re2, im2, w2.Phase / System.Math.PI * 180.0, vac, iac);
                            break;
                        case CalnoRen.Techniques.Impedance.DualEISModes.ReferenceVersusSense2:
                        case CalnoRen.Techniques.Impedance.DualEISModes.SenseWorkingElectrodeVsSense2:
                            var data3 = eisdata2;
                            data3.AddRow(scanindex, frequency, ac, appliedPot, cur, dcCur, re2, im2, w2.Phase / System.Math.PI * 180.0, cur2, dcCur2);
                            break;
                    }

                    if (!OutputCombinedEIS(ref pcks))
                        return;
                }
            }

            // Packets are matched to arrays by position in the line, not by type, so each line of
            // a section must keep the same packet order.
            for (int pckindex = 0; pckindex < pcks.Length; pckindex++)
            {
                var curPck = pcks[pckindex];
                // The first two characters are the type code; a packet shorter than two characters
                // makes Substring throw.
                var curDataType = curPck.Substring(0, 2);
                if (!ms_dataArrayCache[dataActiveIndex].TryGetValue(pckindex, out var dataArray))
                {
                    ms_dataArrayCache[dataActiveIndex][pckindex] = dataArray = CreateDataArray(curDataType);
                    // The array at position 0 is paired with every later array to make a live
                    // curve. Its title joins the section's technique text with the unit
                    // abbreviations of array 0 and of the new array.
                    if (pckindex > 0) //DataArray index 0 does not have a curve for sweep
                    {
                        var curve = new CalnoRen.Plottables.Curve(ms_dataArrayCache[dataActiveIndex][0], dataArray, string.Format("{0} {1} as function of {2}", ClientConnectionMS.SupportedTechniques.GetString(ms_dataActiveCodeCache[dataActiveIndex]), ms_dataArrayCache[dataActiveIndex][0].Unit.Abbreviation, dataArray.Unit.Abbreviation), false);
                        AddCurve(curve);
                        LiveCurves.Add(curve);
                    }
                }

                // Add the value to a curve
                if (dataArray is DataArrayCurrents)
                {
                    // The array class, chosen from the unit in CreateDataArray, is tested before
                    // the type code, so it decides how a value is parsed.
                    ClientConnectionMS.ReadCurrent3(curPck, out CurrentReading newCurrent, ReadingStatus.Unknown);
                    dataArray.Add(newCurrent);
                }
                else if (dataArray is DataArrayPotentials)
                {
                    // Code 15 has unit Volt but type Generic; its array is DataArrayPotentials, so
                    // it is read here as a voltage and never reaches the Generic branch.
                    ClientConnectionMS.ReadVoltage(curPck, out VoltageReading newVoltage, ReadingStatus.Unknown);
                    dataArray.Add(newVoltage);
                }
                else if (GetDataArrayType(curDataType) == DataArrayType.Generic)
                {
                    // A code that maps to Generic but has no known packet id throws, which stops
                    // the processing of the rest of the line.
                    if (!MethodScriptDeviceCapabilities.TryPckIDFromString(curDataType, out MethodScriptDeviceCapabilities.PckIDs id))
                        throw new ArgumentOutOfRangeException($"Cannot create generic valur with id {id}.");

                    // The value is looked up by id in the whole line rather than taken from
                    // curPck; code 77, with a Temperature unit and a plain DataArray, takes this
                    // path.
                    ClientConnectionMS.TryParsePackedInt(pcks, id, out int genericPckValue);
                    dataArray.Add(new GenericValue(genericPckValue));
                }
                else
                {
                    // Any other code is read from the packet's first ten characters, so such
                    // packets must be at least ten characters long.
                    ClientConnectionMS.GetValueFromSubPackage(curPck.Substring(0,10), 10, out double genericValue);
                    dataArray.Add(new GenericValue(genericValue));
                }

                // Each packet notifies its own array of one new point, which is why the bulk
                // notification override below does nothing.
                dataArray.OnNewDataAdded(1);
            }
        }

        /// <summary>
        /// Returns false when every packet belongs to the EIS set. Otherwise it rebuilds the line
        /// as the cell frequency first, followed by the remaining packets in their order. For
        /// example, [frequency, Z real, Z imaginary, temperature] becomes [frequency, temperature],
        /// so the frequency becomes array 0 and thus the x side of every curve.
        /// </summary>
        private bool OutputCombinedEIS(ref string[] pcks)
        {
            var enpcks = pcks.Where(IsNonEISPck).ToArray();
            if (!ArrayHelpers.HasElements(enpcks))
                return false;

            // First throws InvalidOperationException when the line has no cell frequency packet,
            // so non-EIS packets next to EIS readings need one.
            var cell_freq = pcks.First(p => MethodScriptDeviceCapabilities.TryPckIDFromString(p.Substring(0, 2), out var id) && id == MethodScriptDeviceCapabilities.PckIDs.CELL_FREQUENCY);

            pcks = new string[enpcks.Length + 1];
            pcks[0] = cell_freq;
            Array.Copy(enpcks, 0, pcks, 1, enpcks.Length);

            return true;
        }

        /// <summary>
        /// A code with no known id counts as non-EIS and is kept. A known id is kept only outside
        /// 20..43 and when it is not the cell frequency, e.g. id 25 is dropped and id 50 is kept.
        /// </summary>
        private bool IsNonEISPck(string pck)
        {
            if (!MethodScriptDeviceCapabilities.TryPckIDFromString(pck.Substring(0, 2), out var id))
                return true;

            int idValue = (int)id;
            return (idValue < FirstEISPckID || idValue > LastEISPckID) && id != MethodScriptDeviceCapabilities.PckIDs.CELL_FREQUENCY;
        }


        /// <summary>
        /// Points are announced per array in GetTechniqueSpecificPck, so nothing is done here.
        /// </summary>
        protected override void OnNewDataAddedActiveArrays(int nPointsAdded) {}

        /// <summary>
        /// Names the array from its label, its per-section count and measurementCount. For example,
        /// the second Z1 array in the third section opened gets the AC label plus _2_Parameter3.
        /// The array is also registered in the data set.
        /// </summary>
        private DataArray CreateDataArray(string datatype)
        {
            if (!ms_dataArrayCount[dataActiveIndex].ContainsKey(datatype))
                ms_dataArrayCount[dataActiveIndex][datatype] = 1;
            else
                ms_dataArrayCount[dataActiveIndex][datatype] = ms_dataArrayCount[dataActiveIndex][datatype] + 1;

            int count = ms_dataArrayCount[dataActiveIndex][datatype];

            string sweep = GetSweepTypeText(datatype, count);

            var identifier = sweep + measurementCount;

            var unit = GetUnitFromString(datatype);

            var type = GetDataArrayType(datatype);

            // A type string longer than ten characters forces a current array regardless of its
            // unit.
            bool reduceBias = DataArrayIsDeviceADC(datatype);

            DataArray array;
            // The unit picks the array class: Volt gives a potential array and MicroAmpere a
            // current array. Any other unit, including custom override units, gives a plain
            // DataArray with that unit.
            if (unit is CalnoRen.Units.Volt)
                array = new DataArrayPotentials(identifier, type);
            else if (unit is CalnoRen.Units.MicroAmpere || reduceBias)
                array = new DataArrayCurrents(identifier, type);
            else
                array = new DataArray(identifier, unit, type);

            ms_listDataArraysTechnqSpecific.Add(array);

            DataSet.AddDataArray(array);

            return array;
        }

        /// <summary>
        /// Maps known codes to resource labels and appends _count_Parameter; codes are compared
        /// case-sensitively.
        /// </summary>
        private string GetSweepTypeText(string datatype, int count)
        {
            string s = $"_{count}_Parameter";
            switch (datatype)
            {
                case "Z0":
                    return MethodScriptDeviceCapabilities.Resources.StringSamplerDC + s;
                case "Z1":
                    return MethodScriptDeviceCapabilities.Resources.StringSamplerAC + s;
                case "Z2":
                    return MethodScriptDeviceCapabilities.Resources.StringSamplerADCPotential1 + s;
                case "Z3":
                    return MethodScriptDeviceCapabilities.Resources.StringSamplerADCPotential2 + s;
                case "Z5":
                    return MethodScriptDeviceCapabilities.Resources.StringBatteryLevel + s;
                case "Z6":
                    return MethodScriptDeviceCapabilities.Resources.StringExternalSignal + s;
                case "Z8":
                    return MethodScriptDeviceCapabilities.Resources.StringEISZ0 + s;
                case "Z9":
                    return MethodScriptDeviceCapabilities.Resources.StringEISZ + s;
                case "Za":
                    return MethodScriptDeviceCapabilities.Resources.StringEISPhase + s;
                case "Zb":
                    return MethodScriptDeviceCapabilities.Resources.StringEISZRe + s;
                case "Zc":
                    return MethodScriptDeviceCapabilities.Resources.StringEISZIm + s;
                case "Effective Potential":
                    return MethodScriptDeviceCapabilities.Resources.StringSamplerPotentialSubstrate + s;
                case "Current":
                    return MethodScriptDeviceCapabilities.Resources.StringEISCurrent + s;
                case "Potential":
                    return MethodScriptDeviceCapabilities.Resources.StringEISYOffsetPotential + s;
                case "Substrate Current":
                    return MethodScriptDeviceCapabilities.Resources.StringSamplerCurrentSubstrate + s;
                case "BiPot Current":
                    return MethodScriptDeviceCapabilities.Resources.StringEISYBiPotentiostatCurrent + s;
                case "ASV ADC4 Voltage":
                    return MethodScriptDeviceCapabilities.Resources.StringEISASVVOLTAGE + s;
                case "AT ADC4 Voltage":
                    return MethodScriptDeviceCapabilities.Resources.StringEISATVOLTAGE + s;
                case "AU ADC4 Voltage":
                    return MethodScriptDeviceCapabilities.Resources.StringEISAUVOLTAGE + s;
                case "Cell Frequency":
                    return MethodScriptDeviceCapabilities.Resources.StringEISCellFrequency + s;
                // Unlisted codes get the cycle label followed by the raw code, e.g. code 73 with
                // count 1 yields the cycle label, 73 and _1_Parameter.
                default:
                    return MethodScriptDeviceCapabilities.Resources.StringMSCycle + datatype + s;
            }
        }

        /// <summary>
        /// Returns a new unit instance on each call; codes not listed fall back to Index.
        /// </summary>
        private CalnoRen.Units.Unit GetUnitFromString(string datatype)
        {
            switch (datatype)
            {
                case @"0a":
                case @"1a":
                case @"16":
                case @"17":
                case @"18":
                case @"3a":
                case @"28":
                case @"5a":
                case @"6a":
                case @"0b":
                case @"1b":
                case @"19":
                case @"1c":
                case @"53":
                case @"15":
                case @"64":
                case @"72":
                    return new CalnoRen.Units.Volt();

                case @"0c":
                case @"1d":
                case @"1e":
                case @"1f":
                case @"20":
                case @"21":
                case @"25":
                    return new CalnoRen.Units.MicroAmpere();

                case @"36":
                    return new CalnoRen.Units.Phase();

                case @"37":
                    return new CalnoRen.Units.ImpedanceUnit();

                case @"38":
                    return new CalnoRen.Units.RealImpedanceUnit();

                case @"39":
                    return new CalnoRen.Units.ImaginaryImpedanceUnit();

                case @"73":
                    return new CalnoRen.Units.Time();

                case @"76":
                    return new CalnoRen.Units.Hertz();

                case @"77":
                    return new CalnoRen.Units.Temperature();

                // Placement of default among the cases does not matter in C#; it applies only when
                // no listed code matches, so codes 41 to 4d still reach their own blocks below.
                default:
                    return new CalnoRen.Units.Index();

                case @"41":
                case @"42":
                case @"43":
                case @"44":
                case @"46":
                case @"47":
                case @"48":
                    {
                        Units.Unit unit;

                        // When the sandbox overrides this group, the user's unit, quantity and
                        // symbol are used, scaled with SI prefixes or fixed as chosen. Without the
                        // override, the unit is Volt.
                        if (getMethodscripSandbox().OverrideUnitForASVarType)
                        {
                            if (getMethodscripSandbox().CustomUnitASVarTypeUseSIPrefixes)
                                unit = new CalnoRen.Units.CustomSIUnit(getMethodscripSandbox().CustomUnitASVarTypeUnit, getMethodscripSandbox().CustomUnitASVarTypeQuantity, getMethodscripSandbox().CustomUnitASVarTypeSymbol);
                            else
                                unit = new CalnoRen.Units.FixedUnit(getMethodscripSandbox().CustomUnitASVarTypeUnit, getMethodscripSandbox().CustomUnitASVarTypeQuantity, getMethodscripSandbox().CustomUnitASVarTypeSymbol);
                        }
                        else
                            unit = new CalnoRen.Units.Volt();

                        return unit;
                    }

                case @"45":
                    {
                        Units.Unit unit;

                        // Same override rule as above, driven by the AT settings for code 45 only.
                        if (getMethodscripSandbox().OverrideUnitForATVarType)
                        {
                            if (getMethodscripSandbox().CustomUnitATVarTypeUseSIPrefixes)
                                unit = new CalnoRen.Units.CustomSIUnit(getMethodscripSandbox().CustomUnitATVarTypeUnit, getMethodscripSandbox().CustomUnitATVarTypeQuantity, getMethodscripSandbox().CustomUnitATVarTypeSymbol);
                            else
                                unit = new CalnoRen.Units.FixedUnit(getMethodscripSandbox().CustomUnitATVarTypeUnit, getMethodscripSandbox().CustomUnitATVarTypeQuantity, getMethodscripSandbox().CustomUnitATVarTypeSymbol);
                        }
                        else
                            unit = new CalnoRen.Units.Volt();

                        return unit;
                    }

                case @"49":
                case @"4a":
                case @"4b":
                case @"4c":
                case @"4d":
                    {
                        Units.Unit unit;

                        // Same override rule, driven by the AU settings for codes 49 to 4d.
                        if (getMethodscripSandbox().OverrideUnitForAUVarType)
                        {
                            if (getMethodscripSandbox().CustomUnitAUVarTypeUseSIPrefixes)
                                unit = new CalnoRen.Units.CustomSIUnit(getMethodscripSandbox().CustomUnitAUVarTypeUnit, getMethodscripSandbox().CustomUnitAUVarTypeQuantity, getMethodscripSandbox().CustomUnitAUVarTypeSymbol);
                            else
                                unit = new CalnoRen.Units.FixedUnit(getMethodscripSandbox().CustomUnitAUVarTypeUnit, getMethodscripSandbox().CustomUnitAUVarTypeQuantity, getMethodscripSandbox().CustomUnitAUVarTypeSymbol);
                        }
                        else
                            unit = new CalnoRen.Units.Volt();

                        return unit;
                    }
            }
        }

        /// <summary>
        /// Type codes are compared case-sensitively, so A1 and a1 are different codes; codes not
        /// listed become ExtraValue.
        /// </summary>
        private DataArrayType GetDataArrayType(string datatype)
        {
            switch (datatype)
            {
                case @"0a":
                case @"1a":
                case @"16":
                case @"17":
                case @"18":
                case @"3a":
                case @"5a":
                case @"6a":
                case @"0b":
                case @"1b":
                case @"19":
                case @"1c":
                case @"A1":
                case @"A2":
                    return DataArrayType.Potential;

                case @"0c":
                case @"1d":
                case @"1e":
                case @"1f":
                case @"20":
                case @"21":
                    return DataArrayType.Current;

                case @"36":
                    return DataArrayType.Phase;

                case @"37":
                    return DataArrayType.Z;

                case @"38":
                    return DataArrayType.ZRe;

                case @"39":
                    return DataArrayType.ZIm;

                case @"73":
                    return DataArrayType.Time;

                case @"76":
                    return DataArrayType.Frequency;

                // Code 28 has unit Volt in GetUnitFromString, so it is stored in a potential array
                // tagged as an auxiliary input.
                case @"28":
                    return DataArrayType.AuxInput;

                // Code 14 has no unit entry, so it gets an Index unit and a plain DataArray tagged
                // None, which the value loop reads from the packet's first ten characters.
                case @"14":
                    return DataArrayType.None;

                case @"15":
                case @"25":
                case @"64":
                case @"72":
                case @"77":
                case @"78":
                case @"03":
                case @"07":
                case @"30":
                case @"31":
                case @"33":
                case @"34":
                case @"35":
                case @"4e":
                case @"51":
                case @"53":
                case @"54":
                case @"55":
                case @"58":
                case @"65":
                case @"66":
                    return DataArrayType.Generic;

                default:
                    return DataArrayType.ExtraValue;
            }
        }

        /// <summary>
        /// True only for type strings longer than ten characters; CreateDataArray then makes a
        /// current array.
        /// </summary>
        private bool DataArrayIsDeviceADC(string datatype)
        {
            return datatype.Length > 10;
        }

        /// <summary>
        /// Returns a new list, so callers that change it do not alter the arrays kept by this
        /// measurement.
        /// </summary>
        protected override List<DataArray> GetTechniqueSpecificArrays()
        {
            List<DataArray> newArrayList = new List<DataArray>(this.ms_listDataArraysTechnqSpecific);
            return newArrayList;
        }
    }
}
