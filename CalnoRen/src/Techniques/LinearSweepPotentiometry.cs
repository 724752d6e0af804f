using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalnoRen.Data;
using static CalnoRen.Method;
using static CalnoRen.MethodScript;

namespace CalnoRen.Techniques
{
	/// <summary>
	/// LinearSweepPotentiometry, a measurement of potential versus time, while current changes linearly between a begin value and an end value.
	///
	/// Use the BeginCurrent, EndCurrent and StepCurrent variables to set current.
	/// </summary>
	public class LinearSweepPotentiometry : ScanMethod, IMixedModeStageMethod, INPointsMethod, ICurrentScan, IPotentiometric
	{
		/// <summary>
		/// Technique Number
		/// </summary>
		public new const int TechniqueNumber = 17;
		/// <summary>
		/// Name of technique.
		/// </summary>
		public new const string Name = "Linear Sweep Potentiometry";
		/// <summary>
		/// Shorter, more human-readable name of the technique. Useful for GUI applications.
		/// </summary>
		public new const string ShortName = "LSP";
		/// <summary>
		/// ID of the method.
		/// </summary>
		public new const string MethodID = "lsp";

		/// <summary>
		/// Creates an instance of Linear Sweep Potentiometry technique
		/// </summary>
		public LinearSweepPotentiometry() : base(TechniqueNumber)
		{
			Ranging = new AutoRanging();
			RangingPotential = new AutoRangingPotential();
			// Marks the method as controlling current. The defaults below plot current on X and
			// potential on Y.
			MethodIsGalvanostatic = true;
			DefaultXAxis = DataArrayType.Current;
			DefaultYAxis = DataArrayType.Potential;
		}

		/// <summary>
		/// Galvanostatic (if run on a CalnoRen 4 or EmStat pico device)
		/// </summary>
		public override MethodScript.PGStatModes PGStatMode => MethodScript.PGStatModes.GalvanoStatic;

		float gEquilibrationTime;
		/// <summary>
		/// Galvanostatic equilibration time
		/// </summary>
		public float GEquilibrationTime
		{
			get { return gEquilibrationTime; }
			set { SetField(ref gEquilibrationTime, value, () => GEquilibrationTime); }
		}

		/// <summary>
		/// Equilibration time, not used by this technique (always zero)
		/// </summary>
		public override float EquilibrationTime { get => 0; set { } }

		/// <summary>
		/// Off
		/// </summary>
		public override int OCPmode { get => 0; set { } }

		/// <summary>
		/// Potential
		/// </summary>
		public override RangingTypes RangingType => RangingTypes.Potential;

		/// <summary>
		/// Current on X axis start
		/// </summary>
		public override float XLeft => BeginCurrent * (AppliedCurrentRange?.Factor ?? 1);

		/// <summary>
		/// Current on X axis end
		/// </summary>
		public override float XRight => EndCurrent * (AppliedCurrentRange?.Factor ?? 1);

		/// <summary>
		/// The minimum potential on the Y axis.
		/// </summary>
		public override float YBottom => XDirection == CurveDirection.Descending ? 2 : -2;

		/// <summary>
		/// The maximum potential on the Y axis.
		/// </summary>
		public override float YTop => XDirection == CurveDirection.Descending ? -2 : 2;

		/// <summary>
		/// Current direction on X axis
		/// </summary>
		public override CurveDirection XDirection => BeginCurrent > EndCurrent ? CurveDirection.Descending : CurveDirection.Ascending;

		/// <summary>
		/// Potential direction on Y axis
		/// </summary>
		public override CurveDirection YDirection => XDirection;

		/// <summary>
		/// Determines the number of samples of the sequence the method will produce, based on the end, begin, and stepsize values given.
		/// </summary>
		public virtual int nPoints => StepCurrent > 0 ? (int)Math.Round(Math.Abs(EndCurrent - BeginCurrent) / StepCurrent) + 1 : 0;

		/// <summary>
		/// Returns the number of samples for the scan when executed on the given device.
		/// </summary>
		public int GetNPoints(DeviceCapabilities capabilities) => GetRealNPoints(capabilities);

		/// <summary>
		/// The defaults sweep from -1 to 1 range units in steps of 0.01, which gives 201 nominal
		/// points.
		/// </summary>
		float beginCurrent = -1;
		/// <summary>
		/// begin current for the linear sweep
		/// </summary>
		[ScriptOverridable("BeginCurrent", "Irange")]
		public virtual float BeginCurrent
		{
			get
			{
				// NaN marks the no-original-range case, and the return skips scaling when it
				// occurs.
				float cur_orgcrlog = OriginalAppliedCurrentRange == null ? float.NaN : (float)Math.Log10(CurrentRange.GetCRFactor(OriginalAppliedCurrentRange.Value));
				// Stored values are in units of OriginalAppliedCurrentRange. When the applied
				// range differs, the value is scaled by origFactor / appliedFactor so the absolute
				// current stays the same. For example, 0.5 stored with an original factor of 1e-3
				// reads as 5 under an applied factor of 1e-4. With no original range, the raw
				// field is returned.
				return !float.IsNaN(cur_orgcrlog) && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value) ? beginCurrent * (float)Math.Pow(10, cur_orgcrlog - Math.Log10(AppliedCurrentRange.Factor)) : beginCurrent;
			}
			set
			{
				// If the applied range has moved away from the original, the original is first
				// rebased to the applied range, so the new value is taken as given in the applied
				// range. Every other field scaled against OriginalAppliedCurrentRange is then also
				// read unscaled.
				if (OriginalAppliedCurrentRange.HasValue && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value))
					OriginalAppliedCurrentRange = CurrentRange.GetCRfromCRByte(AppliedCurrentRange.CRbyte);

				SetField(ref beginCurrent, value, () => BeginCurrent);
			}
		}

		float beginPotential;
		/// <summary>
		/// begin potential for the linear sweep
		/// </summary>
		public override float BeginPotential { get => beginPotential; set => SetField(ref beginPotential, value, () => BeginPotential); }

		/// <summary>
		/// current (alias for BeginCurrent)
		/// </summary>
		public virtual float Current { get => BeginCurrent; set => BeginCurrent = value; }

		float endCurrent = 1;
		/// <summary>
		/// end current for the linear sweep
		/// </summary>
		[ScriptOverridable("EndCurrent", "Irange")]
		public virtual float EndCurrent
		{
			get
			{
				float cur_orgcrlog = OriginalAppliedCurrentRange == null ? float.NaN : (float)Math.Log10(CurrentRange.GetCRFactor(OriginalAppliedCurrentRange.Value));
				return !float.IsNaN(cur_orgcrlog) && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value) ? endCurrent * (float)Math.Pow(10, cur_orgcrlog - Math.Log10(AppliedCurrentRange.Factor)) : endCurrent;
			}
			set
			{
				if (OriginalAppliedCurrentRange.HasValue && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value))
					OriginalAppliedCurrentRange = CurrentRange.GetCRfromCRByte(AppliedCurrentRange.CRbyte);

				SetField(ref endCurrent, value, () => EndCurrent);
			}
		}

		float stepCurrent = 0.01f;
		/// <summary>
		/// step current for the linear sweep
		/// </summary>
		[ScriptOverridable("StepCurrent", "Irange")]
		public virtual float StepCurrent
		{
			get
			{
				float cur_orgcrlog = OriginalAppliedCurrentRange == null ? float.NaN : (float)Math.Log10(CurrentRange.GetCRFactor(OriginalAppliedCurrentRange.Value));
				return !float.IsNaN(cur_orgcrlog) && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value) ? stepCurrent * (float)Math.Pow(10, cur_orgcrlog - Math.Log10(AppliedCurrentRange.Factor)) : stepCurrent;
			}
			set
			{
				if (OriginalAppliedCurrentRange.HasValue && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value))
					OriginalAppliedCurrentRange = CurrentRange.GetCRfromCRByte(AppliedCurrentRange.CRbyte);

				SetField(ref stepCurrent, value, () => StepCurrent);
			}
		}

		/// <summary>
		/// This initializer does not go through the setter, so OriginalAppliedCurrentRange stays
		/// null and no scaling applies until a range is assigned.
		/// </summary>
		CurrentRange appliedCurrentRange = new CurrentRange(CurrentRanges.cr10uA);
		/// <summary>
		/// The applied current range.
		/// </summary>
		public CurrentRange AppliedCurrentRange
		{
			get => appliedCurrentRange;
			set
			{
				// Assigning a range also resets OriginalAppliedCurrentRange, so stored numbers
				// keep their value and are reinterpreted in the new range. Assigning null keeps
				// the previous original.
				OriginalAppliedCurrentRange = value != null ? CurrentRange.GetCRfromCRByte(value.CRbyte) : OriginalAppliedCurrentRange;
				SetField(ref appliedCurrentRange, value, () => AppliedCurrentRange);
			}
		}

		/// <summary>
		/// Sets the AppliedCurrentRange, but does not generate a PropertyChanged event.
		/// </summary>
		public void SetAppliedCurrentRangeSilent(CurrentRange range) => appliedCurrentRange = range;

		/// <summary>
		/// Null disables the rescaling in the current and scan-rate getters.
		/// </summary>
		CurrentRanges? originalAppliedCurrentRange = null;
		/// <summary>
		/// Determines the select current range of this method
		/// </summary>
		public CurrentRanges? OriginalAppliedCurrentRange { get => originalAppliedCurrentRange; set => originalAppliedCurrentRange = value; }

		/// <summary>
		/// Determines the optimal Current range for this technique based on the its parameters and the device capabilities.
		/// </summary>
		public void SetCompatibleAppliedRangeSilent(DeviceCapabilities capabilities)
		{
			// Writes the field directly and leaves OriginalAppliedCurrentRange alone, so the
			// getters then rescale the stored values to the new range. The raw stored fields are
			// passed, not the scaled getters.
			appliedCurrentRange = this.DetermineOptimalAppliedCurrentRange(new float[] { beginCurrent, endCurrent, stepCurrent }, capabilities);
		}

		/// <summary>
		/// Determines the optimal Current range for this technique based on the its parameters and the device capabilities.
		/// </summary>
		public void SetCompatibleAppliedRange(DeviceCapabilities capabilities)
		{
			SetCompatibleAppliedRangeSilent(capabilities);
			// The silent variant plus this explicit notification raises a single event for
			// AppliedCurrentRange.
			OnPropertyChanged(() => AppliedCurrentRange);
		}

		/// <summary>
		/// Returns an estimate of the duration of the measurement.
		/// </summary>
		/// <param name="capab"></param>
		/// <returns></returns>
		public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
		{
			int nPoints = GetRealNPoints(capab);
			float intervalTime = GetIntervalTime(capab);
			// Returns 0 when the scan rate or point count is not positive.
			return ScanrateG > 0 && nPoints > 0 ? PretreatmentDuration + nPoints * intervalTime : 0;
		}

		float scanrateG = 1;
		/// <summary>
		/// scan-rate in current on x-axis per second
		/// </summary>
		[ScriptOverridable("ScanrateG", "* range/s")]
		public float ScanrateG
		{
			get
			{
				// Same scaling as the current getters: a scan rate in range units per second
				// follows the range factor.
				float cur_orgcrlog = OriginalAppliedCurrentRange == null ? float.NaN : (float)Math.Log10(CurrentRange.GetCRFactor(OriginalAppliedCurrentRange.Value));
				return !float.IsNaN(cur_orgcrlog) && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value) ? scanrateG * (float)Math.Pow(10, cur_orgcrlog - Math.Log10(AppliedCurrentRange.Factor)) : scanrateG;
			}
			set
			{
				// Same rebasing as the current setters.
				if (OriginalAppliedCurrentRange.HasValue && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value))
					OriginalAppliedCurrentRange = CurrentRange.GetCRfromCRByte(AppliedCurrentRange.CRbyte);

				scanrateG = value;
				OnPropertyChanged("ScanrateG");
			}
		}

		/// <summary>
		/// Supported during measurement if CR can be set to auto (cr BYTE = 8), Limit min/max potential (f) can be set in measurement, Smooth can also be set during measurement h
		/// </summary>
		public override bool SupportsHoldDuringMeasurement => true;

		/// <summary>
		/// Returns true if a hardware sync can be done with the given device.
		/// </summary>
		public override bool SupportsHWSync(DeviceCapabilities capabilities) => true;

		/// <summary>
		/// A plain field, so changes raise no PropertyChanged event.
		/// </summary>
		bool vsPrevEI;
		/// <summary>
		/// Measures the E2-E1 instead of cell potential (AD0) versus analog out (DA0)
		/// </summary>
		public bool VsPrevEI { get => vsPrevEI; set => vsPrevEI = value; }

		/// <summary>
		/// Validates this method against the device capabilities provided and returns a list of errors.
		/// </summary>
		protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
		{
			List<MethodError> errors = new List<MethodError>();

			// On CalnoRen4 with range byte 7, both current limits are halved.
			float astrom1 = capab is CalnoRen4Capabilities && AppliedCurrentRange.CRbyte == 7 ? capab.MaxCurrent / 2 : capab.MaxCurrent;
			float astrom2 = capab is CalnoRen4Capabilities && AppliedCurrentRange.CRbyte == 7 ? capab.MinCurrent / 2 : capab.MinCurrent;
			if (BeginCurrent > astrom1)
				errors.Add(new MethodError($"The maximum current of the device is {astrom1}*{AppliedCurrentRange.ToString()}", enumTechniqueParameter.BeginPotential, true));
			else if (BeginCurrent < astrom2)
				errors.Add(new MethodError($"The minimum current of the device is {astrom2}*{AppliedCurrentRange.ToString()}", enumTechniqueParameter.BeginPotential, true));

			if (EndCurrent > astrom1)
				errors.Add(new MethodError($"The maximum current of the device is {astrom1}*{AppliedCurrentRange.ToString()}", enumTechniqueParameter.EndPotential, true));
			else if (EndCurrent < astrom2)
				errors.Add(new MethodError($"The minimum current of the device is {astrom2}*{AppliedCurrentRange.ToString()}", enumTechniqueParameter.EndPotential, true));

			// The sweep span must cover at least one full step.
			if (Math.Abs(EndCurrent - BeginCurrent) < StepCurrent)
				errors.Add(new MethodError("Scan requires more than one step.", enumTechniqueParameter.iStep, true));

			// Currents are in units of the applied range, so 0.25 means a quarter of that range.
			if (StepCurrent > 0.25f)
				errors.Add(new MethodError("Maximum current step is 25% of " + AppliedCurrentRange.ToString(), enumTechniqueParameter.iStep, true));
			// The 0.99 factor keeps a step equal to the DAC step size from being rejected over
			// float rounding.
			if (StepCurrent < capab.DACCurrent.StepSize * 0.99)
				errors.Add(new MethodError($"Current step is too small, {capab.DACCurrent.StepSize}*{AppliedCurrentRange.ToString()} is the smallest step with the applied current range!", enumTechniqueParameter.iStep, true));

			ValidateSamplingIntervals(errors, capab, this, StepCurrent, ScanrateG, RangingPotential);

			errors.AddRange(base.Validate(capab, isVersusOCP));

			if (GetRealNPoints(capab) > capab.MaxNPoints)
				errors.Add(new MethodError("Maximum number of data points exceeded!", enumTechniqueParameter.None, true));

			// ScanrateG / StepCurrent is points per second. It must not exceed the whole rate
			// allowed by MinOnlineIntervalTime, for example 2500 for 0.0004 s.
			if (ScanrateG / StepCurrent > (int)Math.Floor(1 / capab.MinOnlineIntervalTime))
				errors.Add(new MethodError(capab.ToString() + " cannot go this fast!", enumTechniqueParameter.None, true));

			// Uses the quantized step, so the rate checked is the one the device will run.
			if (capab is CalnoRen4Capabilities && (UseLimitMaxValue || UseLimitMinValue) && ScanrateG / GetRealStepCurrent(capab) > 2480)
				errors.Add(new MethodError("The maximum sampling rate is limited to 2.48kHz with limit potential enabled.", enumTechniqueParameter.None, true));

			return errors;
		}

		/// <summary>
		/// Returns the step current that is applied on the device.
		/// </summary>
		public virtual float GetRealStepCurrent(DeviceCapabilities capabilities)
		{
			if (capabilities.DeviceType == Comm.enumDeviceType.CalnoRen)
				return (float)Math.Round((decimal)StepCurrent, 3, MidpointRounding.AwayFromZero);

			float cur = capabilities is MethodScriptDeviceCapabilities ? (float)MethodScript.ConvertToMethodSCRIPTPrecision(StepCurrent) : StepCurrent;
			// Snaps the step to a whole number of DAC codes. The result is never negative.
			return Math.Abs(capabilities.DACCurrent.ToRawBiPolar(cur) * capabilities.DACCurrent.StepSize);
		}

		/// <summary>
		/// Returns the number of data points that the device will use for this technique.
		/// </summary>
		public virtual int GetRealNPoints(DeviceCapabilities capabilities)
		{
			float mnDV = GetRealStepCurrent(capabilities);
			// A zero or infinite real step would make the division below meaningless, so a single
			// point is reported instead.
			if (float.IsInfinity(mnDV) || mnDV == 0)
				return 1;

			int res;
			if (capabilities is CalnoRen4Capabilities || capabilities is MethodScriptDeviceCapabilities)
			{
				float startCur = BeginCurrent, endCur = EndCurrent, stepCur = StepCurrent;
				if (capabilities is MethodScriptDeviceCapabilities)
				{
					startCur = (float)ConvertToMethodSCRIPTPrecision(BeginCurrent);
					endCur = (float)ConvertToMethodSCRIPTPrecision(EndCurrent);
					stepCur = (float)ConvertToMethodSCRIPTPrecision(StepCurrent);
				}

				// The sign is applied after converting the magnitude, so positive and negative
				// currents quantize symmetrically.
				var start = Math.Sign(startCur) * capabilities.DACCurrent.ToRawBiPolar(Math.Abs(startCur));
				var end = Math.Sign(endCur) * capabilities.DACCurrent.ToRawBiPolar(Math.Abs(endCur));
				int step = capabilities.DACCurrent.ToRawBiPolar(Math.Abs(stepCur));

				var diff = Math.Abs(start - end);
				// Integer rounding to the nearest whole step, plus one for the start point. For
				// example, a 100-code span with a 30-code step gives (100 + 15) / 30 = 3, so 4
				// points.
				res = (int)(1 + (diff + step / 2) / step);
			}
			else
			{
				// Truncates and adds no end point. For example, a span of 2 with a step of 0.3
				// gives 6.
				res = (int)(Math.Abs(BeginCurrent - EndCurrent) / StepCurrent);
			}

			return res;
		}

		/// <summary>
		/// Selects an appropriate PGStat mode based on the device and timing of the method
		/// </summary>
		internal override void ResolvePGStatMode(EmStatPicoCapabilities dev, ref PGStatModes selmode, bool forEditor)
		{
			var sc = dev.GetModeSignalTrainCapabilities(selmode);
			// If one step takes less time than the mode's minimum online interval, HighSpeed is
			// chosen before the base logic runs.
			if (StepCurrent / ScanrateG < sc.MinOnlineIntervalTime && selmode != PGStatModes.HighSpeed)
				selmode = PGStatModes.HighSpeed;
			base.ResolvePGStatMode(dev, ref selmode, forEditor);
		}

		/// <summary>
		/// Validate current ranging settings
		/// </summary>
		internal static void ValidateSamplingIntervals(List<MethodError> res, DeviceCapabilities dev, LinearSweepPotentiometry meth, float deltaV, float scanrate, RangingPotential rpot)
		{
			// This is the time per point in seconds, despite the name.
			var mnDV = meth.GetIntervalTime(dev);
			// A positive offline interval takes precedence over the online one.
			if (dev.MinOfflineIntervalTime > 0)
			{
				if (mnDV < dev.MinOfflineIntervalTime)
					res.Add(new MethodError($"Minimum measurement speed is every {(1 / Math.Round(dev.MinOfflineIntervalTime, 5))}s.", enumTechniqueParameter.None, true));
			}
			else if (mnDV < dev.MinOnlineIntervalTime)
				res.Add(new MethodError($"Minimum measurement speed is every {(1 / Math.Round(dev.MinOnlineIntervalTime, 5))}s.", enumTechniqueParameter.None, true));

			// Zero means no per-range minimum, which is the case for devices other than the two
			// handled below and for range bytes not listed.
			float minDelU = 0;
			if (dev is CalnoRenCapabilities)
			{
				switch (meth.AppliedCurrentRange.CRbyte)
				{
					case -1:
						minDelU = 3.14f;
						break;
					case 0:
						minDelU = 0.314f;
						break;
					case 1:
						minDelU = 0.0314f;
						break;
					case 2:
						minDelU = 0.00314f;
						break;
					case 3:
						minDelU = 0.000314f;
						break;
					case 4:
						minDelU = 0.0000314f;
						break;
					case 5:
						minDelU = 0.0000148f;
						break;
					case 6:
						minDelU = 0.00000148f;
						break;
					case 7:
					case 8:
						minDelU = 0.000000295f;
						break;
				}
			}
			else if (dev is MethodScriptDeviceCapabilities msdev)
			{
				if (!msdev.ConfirmCVStepRange(meth.DefaultBandwidth, meth.AppliedCurrentRange))
					res.Add(new MethodError("The scanrate in combination with the current range is too high.", enumTechniqueParameter.iStep, false));
			}

			// The interval time is compared against the per-range minimum chosen above.
			if (mnDV < minDelU)
				res.Add(new MethodError("The scanrate in combination with the current range is too high.", enumTechniqueParameter.iStep, false));

			// Auto-ranging is active only when the minimum and maximum potential ranges differ.
			if (1 / mnDV > dev.MaxSamlingRateAutoRanging && rpot.MinimumPotentialRange != rpot.MaximumPotentialRange)
				res.Add(new MethodError("Sampling of data is too fast for auto-ranging, disable auto-ranging!", enumTechniqueParameter.iStep, false));
		}

		/// <exclude />
		protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
		{
			// Tuple order is (varname, towe, pgstatparam, digioutputmask). Potential is listed
			// first.
			var l = new List<(string, bool, int, int)>
			{
				(parameters.PotentialVariable, true, 0, 1),
				(parameters.CurrentVariable, false, 1, 0)
			};
			return l;
		}

		/// <exclude />
		protected override string MSMaxDataRateOrBandwidthErrorMessage => "The potential step in combination with the scan rate is too high.";

		/// <summary>
		/// Returns a string representation of the object.
		/// </summary>
		public override string ToString() => "Linear Sweep Potentiometry";
		/// <summary>
		/// Returns a short string representation of the object.
		/// </summary>
		public override string ToShortString() => "Linear Sweep Potentiometry";
		/// <summary>
		/// Returns the ID of the method.
		/// </summary>
		public override string GetMethodID() => "lsp";

		/// <summary>
		/// Returns the estimated amount of time required to measure a new datapoint.
		/// </summary>
		protected override float GetResponseTime(DeviceCapabilities capabilities) => GetRealStepCurrent(capabilities) / ScanrateG / 5;

		/// <exclude />
		protected override void ToHex1(EncodedMethodV1 m)
		{
			// Technique fields are encoded before the base fields.
			ToHex1TechniqueSpecific(m);
			base.ToHex1(m);
		}

		/// <summary>
		/// Translates the method to a valid MethodSCRIPT command sequence.
		/// </summary>
		/// <param name="capabilities">The remote device capabilities used to parse the method.</param>
		/// <param name="forEditor">Used internally for the MethodSCRIPT editor. Do not use.</param>
		/// <param name="connMS">Specify an open connection that will be used to send commands for fetching info about loaded scripts. This will also be returned by GetReceiveParser</param>
		/// <remarks>Compatible with MethodSCRIPT 0.9995. This method may change in the future if the syntax of MethodSCRIPT changes.</remarks>
		public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null) => new MethodScriptLSP(this, capabilities, forEditor, connMS);

		/// <exclude />
		public override void ToHex1TechniqueSpecific(EncodedMethodV1 m)
		{
			base.ToHex1TechniqueSpecific(m);
			// Seconds per step. For example, a 0.01 step at ScanrateG 1 gives 0.01 s.
			float stepTime = GetRealStepCurrent(m.Capabilities) / ScanrateG;

			m.SetInt8("Bandwidth", (byte)AppliedCurrentRange.CRbyte);
			// The currents go into the potential-named fields of the encoded method, in range
			// units.
			m.SetAnalog("StartPotential", BeginCurrent);
			m.SetAnalog("E_DC", BeginCurrent);
			// The step carries the sweep direction. For example, begin 1 and end -1 with step 0.01
			// gives -0.01.
			m.SetAnalogDiff("StepPotential", StepCurrent * Math.Sign(EndCurrent - BeginCurrent));
			m.SetInt32("nPDPs", GetRealNPoints(m.Capabilities));
			m.SetTimeCon("Tpot", stepTime);

			// A quarter of the step time, shared among the main channel and each extra value flag.
			// For example, 0.01 s with one flag gives 0.00125 s. SetADTiming may adjust it.
			var adintv = stepTime / 4 / (1 + ClientConnection.CountFlags(typeof(ExtraValueMask), ExtraValueMsk));
			SetADTiming(ref adintv, ref m);

			if (m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen3 || m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen4)
				m.SetInt8("AD0mux", (byte)m.Capabilities.ChannelPotential);

			if (m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen3)
				m.SetInt8("AD0Filt", m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));

			if (m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen4)
			{
				m.SetInt8("AD0Bits", m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
				m.SetInt8("AD0Filt", m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
				m.SetInt8("AD2Filt", ExtraValueMskContainsAnyOrMoreGStat(ExtraValueMsk) ? (byte)5 : m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
			}

		}

		/// <summary>
		/// Returns the number of data points per second the device will acquire during the measurement.
		/// </summary>
		/// <param name="capabilities">The device these parameters will run on. Specify to get a more accurate value.</param>
		public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
		{
			// Without a device the nominal step is used. With a device the quantized step is used,
			// which can give a different rate.
			if (capabilities == null)
				return ScanrateG > 0 && StepCurrent > 0 ? ScanrateG / StepCurrent : 0;
			else
			{
				float rsce = GetRealStepCurrent(capabilities);
				return ScanrateG > 0 && rsce > 0 ? ScanrateG / rsce : 0;
			}
		}

		/// <exclude />
		public override void SerializeTechniqueSpecific(TextWriter tw)
		{
			ValueTextHelper.WriteTagged(tw, "[LSP Specific]");
			// Raw fields are written, not the scaled getters. Together with
			// OriginalAppliedCurrentRange this lets a reload reproduce the same scaling.
			ValueTextHelper.WriteNamedFloat(tw, "ScanrateG", scanrateG);
			ValueTextHelper.WriteNamedFloat(tw, "BeginCurrent", beginCurrent);
			ValueTextHelper.WriteNamedFloat(tw, "EndCurrent", endCurrent);
			ValueTextHelper.WriteNamedFloat(tw, "StepCurrent", stepCurrent);
			ValueTextHelper.WriteNamedInt(tw, "AppliedCurrentRange", (int)AppliedCurrentRange.CRbyte);
			// -1 encodes a null original range. DeSerializeTechniqueSpecific maps it back to null.
			ValueTextHelper.WriteNamedInt(tw, "OriginalAppliedCurrentRange", OriginalAppliedCurrentRange.HasValue ? (int)OriginalAppliedCurrentRange.Value : -1);
			base.SerializeTechniqueSpecific(tw);
		}

		/// <exclude />
		public override void DeSerializeTechniqueSpecific(string contents)
		{
			var line = string.Empty;
			var data = string.Empty;

			using (var sr = new StringReader(contents))
			{
				while (sr.Peek() > -1)
				{
					line = sr.ReadLine();
					ValueTextHelper.SplitKeyValue(line, ref line, ref data);

					switch (line)
					{
						case "ScanrateG": scanrateG = ValueTextHelper.ParseFloat(data); break;
						case "BeginCurrent": beginCurrent = ValueTextHelper.ParseFloat(data); break;
						case "EndCurrent": endCurrent = ValueTextHelper.ParseFloat(data); break;
						case "StepCurrent": stepCurrent = ValueTextHelper.ParseFloat(data); break;
						// The AppliedCurrentRange setter overwrites OriginalAppliedCurrentRange,
						// so the "OriginalAppliedCurrentRange" key must be read after this one to
						// restore it. SerializeTechniqueSpecific writes them in that order.
						case "AppliedCurrentRange": AppliedCurrentRange = new CurrentRange(ValueTextHelper.ParseSByte(data)); break;
						case "OriginalAppliedCurrentRange":
							var ival = ValueTextHelper.ParseInt(data);
							OriginalAppliedCurrentRange = (ival != -1) ? (CurrentRanges)ival : (CurrentRanges?)null;
							break;
					}
				}

				// The base class parses the same text. Keys it does not know are ignored, as they
				// are here.
				base.DeSerializeTechniqueSpecific(contents);
			}
		}

		/// <summary>
		/// Returns the estimated measurement time for one cycle (or measurement) of this technique.
		/// </summary>
		public override float GetIntervalTime(DeviceCapabilities capab) => GetRealStepCurrent(capab) / (capab is MethodScriptDeviceCapabilities ? (float)MethodScript.ConvertToMethodSCRIPTPrecision(ScanrateG) : ScanrateG);

		/// <summary>
		/// Creates an object that will monitor the status of the active measurement.
		/// </summary>
		/// <param name="c">The connection on which the measurement will be started and received on.</param>
		/// <param name="muxChannel">The multiplexer channel that the measurement will be performed on, or -1 to disable multiplexer.</param>
		/// <param name="measType">The type of measurement the new measurement should the start.</param>
		/// <param name="measBuff">The data buffer for the measurement, or null to use a newly created one.</param>
		/// <returns>An active measurement object.</returns>
		public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null) => new GalvScanMeasMS(c, this, muxChannel, measType, measBuff);

		/// <summary>
		/// Receives the measurement asynchronous.
		/// </summary>
		/// <param name="c">The c.</param>
		/// <param name="muxChannel">The mux channel.</param>
		/// <param name="measType">Type of the measure.</param>
		/// <param name="measBuff">The meas buff.</param>
		/// <param name="taskBarrier">The task barrier.</param>
		/// <returns></returns>
		public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
		{
			var gscan = new GalvScanMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
			await gscan.RunMeasurementTaskAsync();
			return gscan;
		}

		/// <exclude />
		protected override float DefaultBandwidth => Method.ConvertRiseTimeToBandwidth(StepCurrent / (8 * ScanrateG));
	}
}
