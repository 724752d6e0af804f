/*
 * Measures current while the applied potential is scanned from a begin to an end potential, and
 * plots current against potential. TechniqueSpecificInit fixes the scan direction and the begin
 * and step potentials in raw DAC units. The PotentialOffset setter recomputes the direction and
 * the begin potential for OCP-relative methods. GetTechniqueSpecificPck uses these values to
 * rebuild the applied potential whenever a packet carries none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CalnoRen.Data;
using CalnoRen.Devices;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;

namespace CalnoRen.Comm
{
	public class PotScanMeasMS : ScanMeasMS
	{
	    public PotScanMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff, true) { }
	    internal PotScanMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, true, measBuff, barrier) { }

		/// <summary>
		/// Signed begin potential in raw DAC units; multiplying by DACPotential.StepSize gives the
		/// potential back.
		/// </summary>
		protected int _correctedBeginPotential;

		/// <summary>
		/// Step potential in raw DAC units, never negative; the scan direction comes from _dir.
		/// </summary>
		protected int _correctedStepPotential;

		private PotentialMethod _MethodAsPotentialMethod
		{
			get
			{
				return Method as PotentialMethod;
			}
		}

		protected override void TechniqueSpecificInit(int channel)
		{
			// +1 for an ascending scan, and -1 otherwise, including when begin equals end.
			_dir = _MethodAsPotentialMethod.BeginPotential < _MethodAsPotentialMethod.EndPotential ? 1 : -1;
			_correctedBeginPotential = Math.Sign(_MethodAsPotentialMethod.BeginPotential) * Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Abs(_MethodAsPotentialMethod.BeginPotential)));
			_correctedStepPotential = Math.Abs(Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(_MethodAsPotentialMethod.StepPotential)));
			string title = AddTitleSuffix(Method.ToShortString() + ResourceStrings.GetString(-932519737), channel);
			string suffix = AddTitleSuffix(string.Empty, channel).ToLower().Replace(ResourceStrings.GetString(-932514119), string.Empty);
			GenericTechniqueSpecificInit(suffix);
			// Plots the most recently added current array against the most recently added
			// potential array.
			Curve curve = new Curve(PotentialData.Last(), CurrentData.Last(), title, false);
			curve.MuxChannel = Method.MuxMethod == MuxMethod.None ? curve.MuxChannel : Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
			AddCurve(curve);
			LiveCurves.Add(curve);
			InitExtraValueCurves(suffix, channel);
		}

		internal override float PotentialOffset
		{
			get
			{
				return base.PotentialOffset;
			}
			set
			{
				base.PotentialOffset = value;
				PotentialMethod method = _MethodAsPotentialMethod;
				// Only these four method types, and only when relative to OCP, have their limits
				// shifted; for any other method the offset is just stored in the base.
				if ((method is LinearSweep || method is SquareWave || method is Pulse || method is ACVoltammetry) && method.IsVersusOCP)
				{
					// A limit is shifted by the offset only when its indexed OCP parameter is set,
					// and is then clamped to the device range. For example, begin 0.5 with offset
					// 0.8 and MaxPotential 1.0 becomes 1.0.
					float begin = (float)MethodScript.ConvertToMethodSCRIPTPrecision(method.OCPUseIndexedPar(0)
						? Math.Max(Math.Min(method.BeginPotential + PotentialOffset, Conn.Capabilities.MaxPotential), Conn.Capabilities.MinPotential)
						: method.BeginPotential);
					float end = (float)MethodScript.ConvertToMethodSCRIPTPrecision(method.OCPUseIndexedPar(1)
						? Math.Max(Math.Min(method.EndPotential + PotentialOffset, Conn.Capabilities.MaxPotential), Conn.Capabilities.MinPotential)
						: method.EndPotential);
					_dir = begin < end ? 1 : -1;
					// The step potential keeps its value from TechniqueSpecificInit; only the
					// direction and the begin potential are recomputed.
					_correctedBeginPotential = Math.Sign(begin) * Conn.Capabilities.DACPotential.ToRawBiPolar(Math.Abs(begin));
				}
			}
		}

		protected override void GetTechniqueSpecificPck(string[] pcks)
		{
			ReadingStatus status = ReadingStatus.Unknown;
			VoltageReading potential;
			CurrentReading current;
			// A packet without a potential gets the expected applied potential rebuilt from the
			// point count. For example, raw begin -100, step 5, _dir 1 and 10 stored points give
			// raw -50, which is then multiplied by StepSize.
			if (!ClientConnectionMS.ReadPotential3(pcks, out potential, ReadingStatus.Unknown))
			{
				float value = (_correctedBeginPotential + _dir * PotentialData[0].Count * _correctedStepPotential) * Conn.Capabilities.DACPotential.StepSize;
				potential = new VoltageReading(value, ReadingStatus.Unknown, (PotentialRange)null, TimingStatus.Unknown);
			}
			// Current is read with index 1 and, like the potential, goes only into the first
			// array.
			ClientConnectionMS.ReadCurrentById(pcks, out current, status, 1);
			PotentialData[0]?.Add(potential);
			CurrentData[0]?.Add(current);
			GetExtraValuePcks(pcks);
		}

		protected override List<DataArray> GetTechniqueSpecificArrays()
		{
			return GetGenericTechniqueSpecificArrays();
		}
	}
}
