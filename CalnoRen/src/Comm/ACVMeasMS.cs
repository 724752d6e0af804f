/*
 * Runs an AC voltammetry potential scan over a MethodScript connection. At setup it creates
 * optional data arrays, and it only creates each one if the method's script declares the matching
 * variable. These arrays are the RE potential, the DC current, the AC potential and the real and
 * imaginary admittance. For each package set it reads the readings by package ID and appends them
 * to the arrays that exist. TechniqueSpecificInit has to run before GetTechniqueSpecificPck,
 * because the arrays, titles and DC live curve it creates stay null until then.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;


namespace CalnoRen.Comm
{
    /// <summary>
    /// Adds AC-specific setup and package parsing to the base potential scan measurement; the base
    /// class supplies the potential and current arrays and the live curves.
    /// </summary>
    public class ACVMeasMS : PotScanMeasMS
    {
        public ACVMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff) { }
        /// <summary>
        /// Same as the public constructor, but also passes a TaskBarrier through to the base class.
        /// </summary>
        internal ACVMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, measBuff, barrier) { }

        /// <summary>
        /// Each of these arrays stays null when its script variable is absent, which is why package
        /// handling appends with the null-conditional operator.
        /// </summary>
        private DataArray clientDataRE;
        private DataArray _extraDataEac;
        private DataArray _dcData;
        private DataArray _rez;
        private DataArray _imz;
        private string _reEtcData;
        private string _reCurrentDCData;
        private string _currentWETitle;
        private string _reImpData;
        private string _imImpData;

        protected override List<DataArray> GetTechniqueSpecificArrays()
        {
            var list = base.GetTechniqueSpecificArrays();

            // The DC current array is reported to the base only when the method requests DC
            // current as an extra value.
            if ((Method.ExtraValueMsk & ExtraValueMask.DCcurrent) == ExtraValueMask.DCcurrent)
            {
                list.Add(_dcData);
            }

            return list;
        }

        protected override void TechniqueSpecificInit(int channel)
        {
            // The DCcurrent flag is cleared while the base initialization runs, so the base sets
            // up as if no DC current were requested. The flag is then restored, and the DC live
            // curve is built here instead.
            bool useDC = ((Method.ExtraValueMsk & ExtraValueMask.DCcurrent) == ExtraValueMask.DCcurrent);
            Method.ExtraValueMsk = Method.ExtraValueMsk & ~ExtraValueMask.DCcurrent;

            base.TechniqueSpecificInit(channel);

            if (useDC)
            {
                Method.ExtraValueMsk = Method.ExtraValueMsk | ExtraValueMask.DCcurrent;
            }

            string extraETitle = AddTitleSuffix(MSPackageKeys.PotentialEAC, channel);
            _reEtcData = AddTitleSuffix(MSPackageKeys.PotentialWE + " RE", channel);

            string extraETitle2 = AddTitleSuffix(MSPackageKeys.PotentialDC, channel);
            _reCurrentDCData = AddTitleSuffix(MSPackageKeys.CurrentDC + " RE", channel);

            _currentWETitle = AddTitleSuffix(MSPackageKeys.CurrentWE, channel);
            _reImpData = AddTitleSuffix("ZRe", channel);
            _imImpData = AddTitleSuffix("ZIm", channel);

            // Relabels the first potential array as the AC potential and the first current array
            // as the working electrode current.
            if (PotentialData[0] != null) PotentialData[0].Description = extraETitle;
            if (CurrentData[0] != null) CurrentData[0].Description = _currentWETitle;


            // The script's variable names decide which optional arrays below are created and
            // registered in the data set.
            List<string> values = Method.GetMSVariableNames(Conn.Capabilities as MethodScriptDeviceCapabilities);

            if (values.Contains(Parameters.PotentialVariable))
            {
                clientDataRE = string.IsNullOrEmpty(_reEtcData) ? new DataArrayPotentials("E", DataArrayType.PotentialExtraRE) : new DataArrayPotentials(_reEtcData, DataArrayType.PotentialExtraRE);
                DataSet.AddArray(DataArrayType.PotentialExtraRE, clientDataRE, false);
            }

            if (values.Contains(Parameters.CurrentVariable))
            {
                _dcData = string.IsNullOrEmpty(_reCurrentDCData) ? new DataArrayCurrents("I", DataArrayType.DCCurrent) : new DataArrayCurrents(_reCurrentDCData, DataArrayType.DCCurrent);
                DataSet.AddArray(DataArrayType.DCCurrent, _dcData, false);
            }

            if (values.Contains(Parameters.ExtraVariable))
            {
                _extraDataEac = string.IsNullOrEmpty(extraETitle2) ? new DataArrayPotentials("E", DataArrayType.Eac) : new DataArrayPotentials(extraETitle2, DataArrayType.Eac);
                DataSet.AddArray(DataArrayType.Eac, _extraDataEac, false);
            }

            if (values.Contains(Parameters.RealImpedanceVariable))
            {
                // The titles say ZRe and ZIm, but these arrays use admittance units and the YRe
                // and YIm types, because package handling stores 1/Z.
                _rez = new DataArray(_reImpData, new Units.RealAdmittanceUnit(), DataArrayType.YRe);
                DataSet.AddArray(DataArrayType.YRe, _rez, false);
            }

            if (values.Contains(Parameters.ImaginaryImpedanceVariable))
            {
                _imz = new DataArray(_imImpData, new Units.ImaginaryAdmittanceUnit(), DataArrayType.YIm);
                DataSet.AddArray(DataArrayType.YIm, _imz, false);
            }

            LiveCurves[0].Title = AddTitleSuffix(Method.ToShortString() + ": Current", channel);

            // Only when DC current was requested is a second live curve added, keyed by the
            // DCcurrent flag in LiveCurvesExtra.
            if (useDC)
            {
                //extra live curve for the dc current measured along with the ac current
                string title = AddTitleSuffix(Method.ToShortString() + ": Current DC", channel);
                var curveDC = new Curve(PotentialData.Last(), _dcData, title, false);
                // With no multiplexing the curve keeps its default channel. Sequential
                // multiplexing uses LastMuxChannel, and any other mux method uses the given
                // channel.
                curveDC.MuxChannel = Method.MuxMethod == MuxMethod.None ? curveDC.MuxChannel : (Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel);
                this.LiveCurvesExtra[ExtraValueMask.DCcurrent] = AddCurve(curveDC);
            }
        }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            ReadingStatus status = ReadingStatus.Unknown;
            ReadingStatus bipotstatus = ReadingStatus.Unknown;

            // The AC current goes into CurrentData on every call without checking the read result.
            // The DC current, applied potential and AC potential are only appended when their read
            // reports success.
            ClientConnectionMS.ReadCurrentById(pcks, out Data.CurrentReading current, bipotstatus,
                MethodScriptDeviceCapabilities.PckIDs.CURRENT_EIS_AC, 1);

            bool dcSuccess = ClientConnectionMS.ReadCurrentById(pcks, out Data.CurrentReading dc, bipotstatus,
                MethodScriptDeviceCapabilities.PckIDs.CURRENT_EIS_DC, 1);

            bool appliedPotentialSuccess = ClientConnectionMS.ReadPotential2(pcks, out Data.VoltageReading appliedPotential, status,
                MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL, 1);

            bool etcSuccess = ClientConnectionMS.ReadPotential2(pcks, out Data.VoltageReading etc, status,
                MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_EIS_AC, 1);


            double Zreal = double.NaN;
            double Zimag = double.NaN;
            bool hasZreal = false, hasZimag = false;
            // Each impedance part comes from the first comma-separated field of its package. The
            // has-flag records that the package was present.
            var subpck = ClientConnectionMS.FindPackage(MethodScriptDeviceCapabilities.PckIDs.ZREAL, pcks, 1);
            if (!string.IsNullOrEmpty(subpck))
            {
                hasZreal = true;
                var subs = subpck.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                ClientConnectionMS.GetValueFromSubPackage(subs[0], (Conn.Capabilities as MethodScriptDeviceCapabilities).GetSubPackageID(MethodScriptDeviceCapabilities.PckIDs.ZREAL), out Zreal, 0);
            }

            subpck = ClientConnectionMS.FindPackage(MethodScriptDeviceCapabilities.PckIDs.ZIMAG, pcks, 1);
            if (!string.IsNullOrEmpty(subpck))
            {
                hasZimag = true;
                var subs = subpck.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                ClientConnectionMS.GetValueFromSubPackage(subs[0], (Conn.Capabilities as MethodScriptDeviceCapabilities).GetSubPackageID(MethodScriptDeviceCapabilities.PckIDs.ZIMAG), out Zimag, 0);
            }

            // The applied potential is computed, not read: begin potential plus direction times
            // the number of points already stored times the step, scaled by the DAC step size. For
            // example, begin 100, direction 1, 3 stored points and step 10 give 130 DAC units. The
            // count is taken before the Add, so the first point gets the begin potential.
            float currentPot = (_correctedBeginPotential + (_dir * PotentialData[0].Count * _correctedStepPotential)) * Conn.Capabilities.DACPotential.StepSize;
            var potential = new VoltageReading(currentPot, ReadingStatus.Unknown, null, TimingStatus.Unknown);
            PotentialData[0]?.Add(potential); //the applied potential
            CurrentData[0]?.Add(current); //the measured current
            if (dcSuccess) _dcData?.Add(dc);
            if (appliedPotentialSuccess) clientDataRE?.Add(appliedPotential);
            if (etcSuccess) _extraDataEac?.Add(etc);
            // Admittance is stored only when both impedance parts arrived. For example, Z = 3+4i
            // gives Y = 1/Z = 0.12−0.16i.
            if (hasZreal && hasZimag)
            {
                var z = new Complex(Zreal, Zimag);
                var y = Complex.Divide(Complex.One, z);
                _rez?.Add(new GenericValue(y.Real));
                _imz?.Add(new GenericValue(y.Imaginary));
            }
        }
    }
}
