/*
 * Models an impedance measurement at a single frequency and prepares the sine waveform the
 * instrument plays for it. Values a caller forces through OverrideValue are recorded as bits in
 * Overrides. DetermineSine checks those bits before computing anything, so forced values are kept
 * and the rest are derived from the EIS settings and Frequency. The static helpers clamp point and
 * period counts into the ranges the fields can hold. The technique reports no device storage, no
 * hardware sync and no MethodSCRIPT form.
 */
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CalnoRen;

namespace CalnoRen.Techniques
{
	public abstract class ImpedimetricIterationMethodBase : TimeMethod
	{
		public bool IsLastIteration;

		public float Frequency;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal float SampleInterval;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal float SineStep;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal uint[] SineTable;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal SineCurve.EnumSine SineType;

		public int numsinestable;

		public byte FilterDAC;

		public byte FilterADC;

		public byte FilterCF;

		public bool HSTAB;

		public byte HSTABByte;

		public bool AcCoupled;

		public byte FilterAc;

		public int PGAoffset;

		public uint realtIntac;

		public ushort nPointsac;

		public ushort Nadc;

		public ushort NadcStart;

		public ushort MDAC;

		public ushort Neqstart;

		public ushort NumMeasurementSines;

		public ushort NumEquilibrationSines;

		public uint MaxSamplingRate;

		public byte Channel;

		public byte Celltype;

		public bool UseExternalAD;

		public EnumOverrides Overrides;

		public byte PGAgain = 1;

		public float tIntac = 0.0001f;

		public string ToHex1String;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal int ReservedCounter;

		internal ImpedimetricIterationMethodBase(int ic)
			: base(ic)
		{
		}

		public override CurveDirection XDirection => CurveDirection.Ascending;

		public override CurveDirection YDirection => CurveDirection.Ascending;

		public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities)
		{
			return false;
		}

		public override bool SupportsHWSync(DeviceCapabilities capabilities)
		{
			return false;
		}

		public override string ToString()
		{
			return StringTable.Get(-932557925);
		}

		/// <summary>
		/// Counts one unit past the pretreatment time, so the result stays positive when
		/// pretreatment is zero.
		/// </summary>
		public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
		{
			return PretreatmentDuration + 1;
		}

		/// <summary>
		/// Checks that every bit of parameter is set, so passing 0 returns true.
		/// </summary>
		public bool IsOverridden(EnumOverrides parameter)
		{
			return (Overrides & parameter) == parameter;
		}

		/// <summary>
		/// Takes one flag at a time; a combined flag value matches no case and reaches the throwing
		/// default. MaxPGAgain only records the flag and sets no field.
		/// </summary>
		public void OverrideValue(EnumOverrides parameter, object value)
		{
			Overrides |= parameter;
			switch (parameter)
			{
			case EnumOverrides.FilterCF:
				FilterCF = Convert.ToByte(value);
				break;
			case EnumOverrides.FilterAC:
				FilterAc = Convert.ToByte(value);
				break;
			case EnumOverrides.PGAgain:
				PGAgain = Convert.ToByte(value);
				break;
			case EnumOverrides.PGAoffset:
				PGAoffset = Convert.ToInt32(value);
				break;
			case EnumOverrides.tIntac:
				tIntac = Convert.ToSingle(value);
				break;
			case EnumOverrides.nPointsac:
				nPointsac = Convert.ToUInt16(value);
				break;
			case EnumOverrides.Nadc:
				Nadc = Convert.ToUInt16(value);
				break;
			case EnumOverrides.MDAC:
				MDAC = Convert.ToUInt16(value);
				break;
			case EnumOverrides.Neqstart:
				Neqstart = Convert.ToUInt16(value);
				break;
			case EnumOverrides.NumMeasurementSines:
				NumMeasurementSines = Convert.ToUInt16(value);
				break;
			case EnumOverrides.NumEquilibrationSines:
				NumEquilibrationSines = Convert.ToUInt16(value);
				break;
			case EnumOverrides.HSTAB:
				HSTAB = Convert.ToBoolean(value);
				break;
			case EnumOverrides.HSTABByte:
				HSTABByte = Convert.ToByte(value);
				break;
			case EnumOverrides.AcCoupled:
				AcCoupled = Convert.ToBoolean(value);
				break;
			case EnumOverrides.Channel:
				Channel = Convert.ToByte(value);
				break;
			case EnumOverrides.Celltype:
				Celltype = Convert.ToByte(value);
				break;
			case EnumOverrides.FilterDAC:
				FilterDAC = Convert.ToByte(value);
				break;
			case EnumOverrides.FilterADC:
				FilterADC = Convert.ToByte(value);
				break;
			case EnumOverrides.MaxSamplingRate:
				MaxSamplingRate = Convert.ToUInt32(value);
				break;
			case EnumOverrides.ADC:
				UseExternalAD = Convert.ToBoolean(value);
				break;
			default:
				throw new ArgumentOutOfRangeException("parameter");
			case EnumOverrides.MaxPGAgain:
				break;
			}
		}

		public void ClearOverrides()
		{
			Overrides = 0;
		}

		/// <summary>
		/// Truncates samplingtime times frequency and clamps it to 1..65535 so it fits a ushort;
		/// for example 0.5 and 10 give 5, and 0 gives 1.
		/// </summary>
		public static ushort GetNumMeasurementSines(float samplingtime, float frequency)
		{
			int num = (int)(samplingtime * frequency);
			ushort result;
			if (num < 1)
			{
				result = 1;
			}
			else if (num > 65535)
			{
				result = 65535;
			}
			else
			{
				result = (ushort)num;
			}
			return result;
		}

		/// <summary>
		/// A frequency of 0 gives positive infinity here rather than an exception.
		/// </summary>
		protected override float GetResponseTime(DeviceCapabilities capabilities)
		{
			return 1f / Frequency;
		}

		/// <summary>Points measured per second over the estimated duration.</summary>
		public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
		{
			float duration = GetMinimumEstimatedMeasurementDuration(capabilities);
			// Divides by the estimate from GetMinimumEstimatedMeasurementDuration, so any override
			// of that method changes this rate too.
			return duration > 0 ? nPoints / duration : 0f;
		}

		/// <summary>This technique is encoded as a parameter block only; MethodSCRIPT instruments do not run it.</summary>
		public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null) =>
			throw new NotSupportedException(GetMethodID() + " cannot run as a MethodSCRIPT.");

		/// <summary>
		/// Rounds the rate-to-frequency ratio down to a multiple of 4 and then clamps it, for
		/// example 1000 and 30 give 33 then 32. The clamps can bring back a non-multiple of 4, and
		/// maxPoints wins when it is below minPoints. A frequency within 1e-6 of zero returns 0 and
		/// skips both bounds.
		/// </summary>
		public static int GetNPoints(float maxSamplingRate, float frequency, int minPoints, int maxPoints)
		{
			int num;
			int result;
			if (Math.Abs(frequency) < 1E-06f)
			{
				result = 0;
			}
			else
			{
				num = (int)(maxSamplingRate / frequency);
				num = num / 4 * 4;
				if (num < minPoints)
				{
					num = minPoints;
				}
				if (num > maxPoints)
				{
					num = maxPoints;
				}
				result = num;
			}
			return result;
		}

		public void DetermineSine(EISSettingsPS3 eisSettings)
		{
			int num;
			float samplingRate;
			float num2;
			float num3;
			if (!IsOverridden(EnumOverrides.ADC))
			{
				// Without an ADC override the settings pick the rate for this frequency; with one,
				// UseExternalAD selects the 16-bit or 12-bit maximum.
				samplingRate = eisSettings.GetSamplingRate(Frequency);
			}
			else
			{
				samplingRate = (UseExternalAD ? eisSettings.MaxRateAD16 : eisSettings.MaxRateAD12);
			}
			numsinestable = 1;
			if (!IsOverridden(EnumOverrides.nPointsac))
			{
				// Casting to ushort assumes the settings keep MaxPointsac within 65535.
				nPointsac = (ushort)GetNPoints(samplingRate, Frequency, eisSettings.MinPointsac, eisSettings.MaxPointsac);
			}
			SineTable = new uint[nPointsac];
			// The step is 2π/nPointsac, so the table holds exactly one period.
			num3 = (float)(Math.PI * 2 / nPointsac * numsinestable);
			for (num = 0; num < SineTable.Length; num++)
			{
				num2 = (float)Math.Sin(num3 * (float)num);
				// The sine is centred at 32768 with amplitude 32760, so entries run from about 8
				// to 65528. With 4 points the entries are about 32768, 65528, 32768 and 8.
				SineTable[num] = (uint)(32768f + num2 * 32760f);
			}
		}

		protected double GetRealFrequency(uint tIntAc)
		{
			// The top byte selects a divisor from array, and the low 24 bits hold a value that is
			// divided by it and read as a period.
			int num = (int)(tIntAc & 4278190080u) >> 24;
			uint num2 = tIntAc & 16777215;
			float[] array = new float[3]
			{
				1E+09f,
				1E+06f,
				1000f
			};
			int[] array2 = new int[4]
			{
				2,
				8,
				32,
				128
			};
			// Tries each multiplier in turn and stops at the first where the period expressed as a
			// count of 1.5625e-8 × multiplier steps fits in 16 bits. For example top byte 1 and
			// value 1000 give 0.001, a count of 32000 at multiplier 2, and 1000 as the result. The
			// count is truncated, so the result can be slightly above 1 / period.
			for (int i = 0; i < 4; i++)
			{
				uint num3 = (uint)((float)num2 / array[num] / (1f / (64000000 / array2[i])));
				if (num3 <= 65535)
				{
					return 1.0 / (1.5625E-08 * (double)array2[i] * (double)num3);
				}
			}
			// Reached only when even multiplier 128 overflows 16 bits, and then uses the period
			// directly without quantizing it.
			return 1.0 / ((float)num2 / array[num]);
		}

		protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
		{
			return null;
		}

		internal abstract SineCurve GetSineCurve();

		public enum EnumInternalChannel
		{
			Ibipolar = 34,
			Ebipolar = 35
		}

		[Flags]
		public enum EnumOverrides
		{
			FilterCF = 1,
			FilterAC = 2,
			PGAgain = 4,
			PGAoffset = 8,
			tIntac = 16,
			nPointsac = 32,
			Nadc = 64,
			MDAC = 128,
			Neqstart = 256,
			NumMeasurementSines = 512,
			NumEquilibrationSines = 1024,
			Channel = 2048,
			ADC = 4096,
			HSTAB = 8192,
			AcCoupled = 16384,
			MaxPGAgain = 32768,
			FilterDAC = 65536,
			FilterADC = 131072,
			MaxSamplingRate = 262144,
			HSTABByte = 524288,
			Celltype = 1048576
		}
	}
}
