/*
 * Turns a method's shared settings into device form and into saved text, and runs its
 * open-circuit-potential (OCP) parameter lookups by property name. ToHex0 writes the pretreatment,
 * stirrer, power-line and bipot fields into a version-0 encoded block around a call to Ranging.
 * The timing helpers round a requested measurement time to what the ADC can do and write the
 * result into the encoded block. OCP properties must be registered before the lookups run, because
 * registration order sets each one's index and its bit in OCPmode. Serialize writes the common
 * settings as tagged groups and ends with the virtual technique-specific part.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Units;
namespace CalnoRen
{
	public abstract partial class Method : INotifyPropertyChanged
	{
		protected virtual void ToHex0(EncodedMethodV0 m)
		{
			m[32] = (byte)Technique;
			// Byte 47 is chosen by exact match on the whole mask, so a mask that combines several
			// flags takes the default 0. The bipot block at the end tests only the BipotWE bit.
			if (ExtraValueMsk != 0)
			{
				switch (ExtraValueMsk)
				{
				// These two masks leave byte 47 at whatever value m already holds.
				case ExtraValueMask.CurrentExtraWE:
				case ExtraValueMask.PotentialExtraRE:
					break;
				case ExtraValueMask.BipotWE:
					m[47] = (byte)m.Capabilities.ChannelWE2;
					break;
				case ExtraValueMask.AuxInput:
					m[47] = (byte)m.Capabilities.ChannelAUX;
					break;
				case ExtraValueMask.Reverse:
					m[47] = 9;
					break;
				default:
					m[47] = 0;
					break;
				}
			}
			else
			{
				m[47] = 0;
			}
			// Flag 32 at offset 64 is only ever set here, never cleared, so any other PowerFreq
			// leaves it as m had it.
			if (PowerFreq == 50)
			{
				m.SetBool(64, 32);
			}
			if (UseStirrer)
			{
				m.SetBool(64, 64);
			}
			m.SetTime2(10, ConditioningTime);
			m.SetAnalog(28, ConditioningPotential);
			// Time and potential are written in all cases, but the enable flag is set only for a
			// positive time when the method is not relative to OCP.
			if (ConditioningTime > 0f && !IsVersusOCP)
			{
				m.SetBool(64, 1024);
			}
			m.SetTime2(12, DepositionTime);
			m.SetAnalog(30, DepositionPotential);
			if (DepositionTime > 0f && !IsVersusOCP)
			{
				m.SetBool(64, 512);
			}
			m.SetTime2(14, EquilibrationTime);
			if (EquilibrationTime > 0f)
			{
				m.SetBool(64, 256);
			}
			m.SetAnalog(26, StandbyPotential);
			if (CellOnAfterMeasurement)
			{
				m.SetBool(64, 8192);
			}
			// Byte 9 is assigned after this call, so within this method the bipot range value is
			// the last write to that byte.
			Ranging.SendEncodedMethod(m);
			if ((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
			{
				// The bipot potential is passed through the calibration when one exists and is
				// then stored negated. For example, a corrected 0.2 is written as -0.2.
				float num = BiPotPotential;
				if (m.Capabilities.BiPotCalibration != null)
				{
					num = m.Capabilities.BiPotCalibration.GetCorrectedPSBiPotPotential(num);
				}
				m.SetAnalog(18, 0f - num);
				// A single bit marks the bipot current range. For example, CRbyte 3 gives 8.
				m[9] = (byte)(1 << BiPotCR.CRbyte);
			}
		}

		/// <summary>
		/// Returns string.Empty on every path. Only CalnoRen3 reaches the GetResponseTime call.
		/// </summary>
		public string ValidateResponseTime(DeviceCapabilities capab)
		{
			if (capab.DeviceType != enumDeviceType.CalnoRen3)
			{
				return string.Empty;
			}
			float responseTime = GetResponseTime(capab);
			return string.Empty;
		}

		/// <summary>
		/// tmeas is rounded in place. The delay code goes to byte 33 and the power-of-two exponent
		/// of the ADC cycle count goes to byte 1.
		/// </summary>
		protected void AdjustMeasurementTime(ref float tmeas, EncodedMethodV0 m)
		{
			AdjustMeasurementTime(ref tmeas, out var numberadcycles, out var addelay);
			m[33] = addelay;
			m[1] = numberadcycles;
		}

		/// <summary>
		/// The result is the largest power-of-two multiple of the step num that does not exceed
		/// tmeas, with exponent 0 as the floor and no upper cap. For example, tmeas 0.01 below
		/// PowerLinePeriod gives a ratio of 0.01/0.000416 ≈ 24.04 and an exponent of 4, so tmeas
		/// becomes 16 × 0.000416 = 0.006656 and addelay is 1.
		/// </summary>
		protected void AdjustMeasurementTime(ref float tmeas, out byte numberadcycles, out byte addelay)
		{
			float num;
			if (tmeas < PowerLinePeriod)
			{
				num = 0.000416f;
				addelay = 1;
			}
			else
			{
				// Times of one period or longer are first truncated to whole power-line periods.
				// For example, 2.7 periods becomes 2. Convert.ToInt16 throws OverflowException if
				// the count exceeds 32767.
				tmeas = Convert.ToInt16((int)(tmeas / PowerLinePeriod)) * PowerLinePeriod;
				if (PowerFreq == 60)
				{
					num = 0.0005208f;
					addelay = 3;
				}
				else
				{
					num = 0.000625f;
					addelay = 5;
				}
			}
			float num2;
			// Clamping the ratio to 1 makes the log 0. Without it, a negative log would make
			// Convert.ToByte throw.
			if ((num2 = tmeas / num) < 1f)
			{
				num2 = 1f;
			}
			numberadcycles = Convert.ToByte((int)(Math.Log(num2) / Math.Log(2.0)));
			tmeas = Convert.ToSingle(Math.Pow(2.0, numberadcycles)) * num;
		}

		protected void SetADTiming(ref float tmeas, ref EncodedMethodV1 m)
		{
			// CalnoRen3 and CalnoRen4 take a time constant; every other device takes an ADC cycle
			// count.
			if (m.Capabilities is CalnoRen4Capabilities || m.Capabilities is CalnoRen3Capabilities)
			{
				SetTimeConstant(ref tmeas, ref m);
			}
			else
			{
				SetAdcCycles(ref tmeas, ref m);
			}
		}

		protected void GetADTiming(ref float tmeas, ref EncodedMethodV1 m)
		{
			// Only CalnoRen4 changes tmeas and m here. For any other device both are left
			// untouched.
			if (m.Capabilities is CalnoRen4Capabilities)
			{
				SetTimeConstant(ref tmeas, ref m);
			}
		}

		/// <summary>
		/// Unlike AdjustMeasurementTime, tmeas is not first truncated to whole periods. For
		/// example, at 50 Hz with tmeas 0.1 at or above PowerLinePeriod, 0.1/0.0003125 = 320, the
		/// exponent is 8, and tmeas becomes 256 × 0.0003125 = 0.08.
		/// </summary>
		internal void SetAdcCycles(ref float tmeas, ref EncodedMethodV1 m)
		{
			double num;
			byte n;
			byte num3;
			if (PowerFreq == 60)
			{
				num = 0.0002604;
				n = 5;
				num3 = 1;
			}
			else
			{
				num = 0.0003125;
				n = 11;
				num3 = 14;
			}
			// Below one power-line period the step and both extra codes are the same for either
			// frequency, overriding the values chosen just above.
			if (tmeas < PowerLinePeriod)
			{
				num = 0.000222;
				n = 0;
				num3 = 0;
			}
			// The int cast truncates, and anything below one step is raised to 1, which gives
			// exponent 0.
			int num4 = (int)(tmeas / num);
			if (num4 < 1)
			{
				num4 = 1;
			}
			byte b2 = Convert.ToByte((int)(Math.Log(num4) / Math.Log(2.0)));
			// The exponent is capped at 11, so tmeas can come back at most 2048 steps long, e.g.
			// 0.64 at 50 Hz above one period.
			if (b2 > 11)
			{
				b2 = 11;
			}
			tmeas = Convert.ToSingle(Math.Pow(2.0, b2) * num);
			// The three settings are keyed by "S" followed by the four-digit hex form of each
			// number.
			m.SetInt8("S" + 667u.ToString("X4"), b2);
			m.SetInt8("S" + 735u.ToString("X4"), n);
			m.SetInt8("S" + 742u.ToString("X4"), num3);
		}

		/// <summary>
		/// Times shorter than one period pass through unchanged. Longer times are truncated to
		/// whole periods and capped at 600 periods, and tmeas is updated to match. For example, 2.7
		/// periods becomes 2, and 700 becomes 600.
		/// </summary>
		private void SetTimeConstant(ref float tmeas, ref EncodedMethodV1 m)
		{
			float num;
			if (tmeas < PowerLinePeriod)
			{
				num = tmeas;
			}
			else
			{
				int num2 = (int)(tmeas / PowerLinePeriod);
				if (num2 > 600)
				{
					num2 = 600;
				}
				num = (float)num2 * PowerLinePeriod;
				tmeas = num;
			}
			m.SetTimeCon("S" + 752u.ToString("X4"), num);
		}

		/// <summary>
		/// Pass -1 to get the first selected channel. The result is -1 when no selected channel
		/// lies after iLastChannel. Any iLastChannel below -1 indexes the array with a negative
		/// number and throws.
		/// </summary>
		public int GetNextSelectedMuxChannel(int iLastChannel)
		{
			int num = UseMuxChannel.Length;
			int num2 = iLastChannel + 1;
			while (num2 < UseMuxChannel.Length && !UseMuxChannel[num2])
			{
				num2++;
			}
			if (num2 >= num)
			{
				return -1;
			}
			return num2;
		}

		public bool MuxNoTimeResetForNextChannel
		{
			get
			{
				return holdEnabledFlag;
			}
			set
			{
				SetField(ref holdEnabledFlag, value, () => MuxNoTimeResetForNextChannel);
			}
		}

		public virtual int OCPmode
		{
			get
			{
				return ocpMode;
			}
			set
			{
				SetField(ref ocpMode, value, () => OCPmode);
			}
		}

		/// <summary>
		/// Tests bit i of OCPmode. For example, OCPmode 5 selects indices 0 and 2. C# masks the
		/// shift count to five bits, so i = 32 tests bit 0.
		/// </summary>
		public bool OCPUseIndexedPar(int i)
		{
			return (OCPmode & (1 << i)) == 1 << i;
		}

		/// <summary>
		/// Zero until the first RegisterOcpParameter call creates the lists.
		/// </summary>
		public int nOCPparameters => channelNameList?.Count ?? 0;

		/// <summary>
		/// Both lists are created together and each gets the same name, so index i names the same
		/// property in both and maps to bit i of OCPmode. Registration order therefore fixes the
		/// bits. A body that is not a member access leaves memberExpression null and throws.
		/// Duplicates are appended again.
		/// </summary>
		internal void RegisterOcpParameter<T>(Expression<Func<T>> propertyExpression)
		{
			if (channelNameList == null)
			{
				ocpParameterNames = new List<string>();
				channelNameList = new List<string>();
			}
			MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
			ocpParameterNames.Add(memberExpression.Member.Name);
			channelNameList.Add(memberExpression.Member.Name);
		}

		/// <summary>
		/// This list is separate, and it pairs with ocpParameterNames only by position.
		/// OCPSetEValue and OCPGetOCPCorrectedEvalue read it by index.
		/// </summary>
		internal void RegisterOcpCorrectedParameter<T>(Expression<Func<T>> propertyExpression)
		{
			if (ocpCorrectedNames == null)
			{
				ocpCorrectedNames = new List<string>();
			}
			MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
			ocpCorrectedNames.Add(memberExpression.Member.Name);
		}

		/// <summary>
		/// Returns false when nothing is registered or the name is absent. Otherwise it tests the
		/// bit at the name's first index.
		/// </summary>
		public bool OCPUsePar<T>(Expression<Func<T>> propertyExpression)
		{
			MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
			List<string> list = ocpParameterNames;
			int num = ((list != null) ? list.IndexOf(memberExpression.Member.Name) : (-1));
			int num2 = num;
			if (num2 < 0)
			{
				return false;
			}
			return (OCPmode & (1 << num2)) == 1 << num2;
		}

		public string OCPGetLabelIndexedPar(int i)
		{
			return channelNameList[i];
		}

		/// <summary>
		/// The property is found by name on the runtime type. A missing name leaves runtimeProperty
		/// null and throws, and a property that cannot take a float makes SetValue throw
		/// ArgumentException.
		/// </summary>
		public void OCPSetEValue(int i, float value)
		{
			PropertyInfo runtimeProperty = GetType().GetRuntimeProperty(ocpCorrectedNames[i]);
			runtimeProperty.SetValue(this, value);
		}

		public float OCPGetEValue(int i)
		{
			// The (float) cast unboxes, so it throws InvalidCastException unless the property's
			// value is exactly a float.
			PropertyInfo runtimeProperty = GetType().GetRuntimeProperty(ocpParameterNames[i]);
			return (float)runtimeProperty.GetValue(this);
		}

		public float OCPGetOCPCorrectedEvalue(int i)
		{
			PropertyInfo runtimeProperty = GetType().GetRuntimeProperty(ocpCorrectedNames[i]);
			return (float)runtimeProperty.GetValue(this);
		}

		/// <summary>
		/// Any positive mode counts as relative to OCP. Zero and negative values do not.
		/// </summary>
		public bool IsVersusOCP => OCPmode > 0;

		public float OCPMaxOCPTime
		{
			get
			{
				return lowerLimit;
			}
			set
			{
				SetField(ref lowerLimit, value, () => OCPMaxOCPTime);
			}
		}

		public float OCPStabilityCriterion
		{
			get
			{
				return ocpStabilityCriterion;
			}
			set
			{
				SetField(ref ocpStabilityCriterion, value, () => OCPStabilityCriterion);
			}
		}

		public float AnodicSlope
		{
			get
			{
				return anodicSlope;
			}
			set
			{
				SetField(ref anodicSlope, value, () => AnodicSlope);
			}
		}

		public float CathodicSlope
		{
			get
			{
				return cathodicSlope;
			}
			set
			{
				SetField(ref cathodicSlope, value, () => CathodicSlope);
			}
		}

		public float Weight
		{
			get
			{
				return leadTime;
			}
			set
			{
				SetField(ref leadTime, value, () => Weight);
			}
		}

		public float Area
		{
			get
			{
				return areaValue;
			}
			set
			{
				SetField(ref areaValue, value, () => Area);
			}
		}

		public float Density
		{
			get
			{
				return densityValue;
			}
			set
			{
				SetField(ref densityValue, value, () => Density);
			}
		}

		/// <summary>
		/// The base reports one scan, and assigning throws unless a derived type overrides the
		/// setter.
		/// </summary>
		public virtual int nScans
		{
			get
			{
				return 1;
			}
			set
			{
				throw new InvalidOperationException();
			}
		}

		public virtual int nAvgScans
		{
			get
			{
				return 1;
			}
			set
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Each group starts with a "meth" tag, and the order of writes sets the layout of the
		/// text. The pretreatment limit groups, potential ranging, corrosion values, concentration
		/// unit and PolyEmStat settings are written only when their condition holds, so their keys
		/// may be absent.
		/// </summary>
		public virtual void Serialize(TextWriter tw)
		{
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedInt(tw, "FILEVERSION", 1);
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedText(tw, "METHODID", GetMethodID());
			ValueTextHelper.WriteNamedInt(tw, "TECHNIQUE", Technique);
			ValueTextHelper.WriteNamedText(tw, "NOTES", RichTextConversions.ConvertRichTextToSaveString(Notes));
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedFloat(tw, "E_CONDITION", ConditioningPotential);
			ValueTextHelper.WriteNamedFloat(tw, "T_CONDITION", ConditioningTime);
			ValueTextHelper.WriteNamedFloat(tw, "E_DEPOS", DepositionPotential);
			ValueTextHelper.WriteNamedFloat(tw, "T_DEPOS", DepositionTime);
			ValueTextHelper.WriteNamedFloat(tw, "T_EQUIL", EquilibrationTime);
			ValueTextHelper.WriteNamedFloat(tw, "E_STANDBY", StandbyPotential);
			ValueTextHelper.WriteNamedFloat(tw, "T_STANDBY", StandbyTime);
			ValueTextHelper.WriteNamedText(tw, "CELLON", CellOnAfterMeasurement.ToString());
			if (UsePretLimitMaxValue)
			{
				ValueTextHelper.WriteTagged(tw, "meth");
				ValueTextHelper.WriteNamedBool(tw, "HASFIELD_PRETLIMITMAX", true);
				ValueTextHelper.WriteNamedFloat(tw, "FIELD_PRETLIMITMAX", PretLimitMaxValue);
			}
			if (UsePretLimitMinValue)
			{
				ValueTextHelper.WriteTagged(tw, "meth");
				ValueTextHelper.WriteNamedBool(tw, "HASFIELD_PRETLIMITMIN", true);
				ValueTextHelper.WriteNamedFloat(tw, "FIELD_PRETLIMITMIN", PretLimitMinValue);
			}
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedFloat(tw, "DP_MIN_HEIGHT", MinPeakHeight);
			ValueTextHelper.WriteNamedFloat(tw, "DP_MIN_WIDTH", MinPeakWidth);
			ValueTextHelper.WriteNamedFloat(tw, "DP_OVERLAP", PeakOverlap);
			ValueTextHelper.WriteNamedFloat(tw, "DP_PEAK_WINDOW", PeakWindow);
			ValueTextHelper.WriteNamedInt(tw, "SMOOTH_LEVEL", SmoothLevel);
			ValueTextHelper.WriteTagged(tw, "meth");
			// The pairing is fixed here: CR_RANGING holds the minimum log, _STEPWISE the maximum
			// and _FINALVALUE the start. Swapping getters changes what lands under each key.
			ValueTextHelper.WriteNamedInt(tw, "CR_RANGING", Ranging.GetMinimumLog());
			ValueTextHelper.WriteNamedInt(tw, "CR_RANGING_STEPWISE", Ranging.GetMaximumLog());
			ValueTextHelper.WriteNamedInt(tw, "CR_RANGING2_FINALVALUE", Ranging.GetStartLog());
			ValueTextHelper.WriteNamedInt(tw, "CR_MIN", (int)Ranging.MinimumCurrentRange.CRbyte);
			ValueTextHelper.WriteNamedInt(tw, "CR_MAX", (int)Ranging.MaximumCurrentRange.CRbyte);
			ValueTextHelper.WriteNamedInt(tw, "CR_START", (int)Ranging.StartCurrentRange.CRbyte);
			ValueTextHelper.WriteTagged(tw, "meth");
			if (RangingPotential != null)
			{
				ValueTextHelper.WriteNamedInt(tw, "PR_RANGING", RangingPotential.GetMinimumLog());
				ValueTextHelper.WriteNamedInt(tw, "PR_RANGING_STEPWISE", RangingPotential.GetMaximumLog());
				ValueTextHelper.WriteNamedInt(tw, "PR_RANGING2_FINALVALUE", RangingPotential.GetStartLog());
				ValueTextHelper.WriteNamedInt(tw, "PR_START", (int)RangingPotential.StartPotentialRange.PR);
				ValueTextHelper.WriteNamedInt(tw, "PR_MIN", (int)RangingPotential.MinimumPotentialRange.PR);
				ValueTextHelper.WriteNamedInt(tw, "PR_MAX", (int)RangingPotential.MaximumPotentialRange.PR);
			}
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedInt(tw, "EXTRAVALUE", (int)ExtraValueMsk);
			ValueTextHelper.WriteNamedInt(tw, "SE2VSXCHANNEL", (int)SE2vsXChannel);
			ValueTextHelper.WriteNamedBool(tw, "USE_STIRRER", UseStirrer);
			ValueTextHelper.WriteNamedFloat(tw, "BIPOTPOTENTIAL", BiPotPotential);
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedInt(tw, "MUXMETHOD", (int)MuxMethod);
			// The mux selection is written twice, as a big-integer mask from the helper and as
			// MuxSett text.
			ValueTextHelper.WriteNamedBigInteger(tw, "MUXUSECHANNEL", ValueTextHelper.GetMuxChannelMask(this));
			ValueTextHelper.WriteNamedText(tw, "MUXUSECHANNEL_string", MuxSett.ToString());
			ValueTextHelper.WriteNamedBool(tw, "MUX_SEQ_TIMING_RESET", MuxNoTimeResetForNextChannel);
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedFloat(tw, "VIEW_BOTTOM", ViewBottom);
			ValueTextHelper.WriteNamedFloat(tw, "VIEW_LEFT", ViewLeft);
			ValueTextHelper.WriteNamedFloat(tw, "VIEW_RIGHT", ViewRight);
			ValueTextHelper.WriteNamedFloat(tw, "VIEW_TOP", ViewTop);
			if (SupportsCorrosion)
			{
				ValueTextHelper.WriteTagged(tw, "meth");
				ValueTextHelper.WriteNamedFloat(tw, "AREA", Area);
				ValueTextHelper.WriteNamedFloat(tw, "DENSITY", Density);
				ValueTextHelper.WriteNamedFloat(tw, "BA", AnodicSlope);
				ValueTextHelper.WriteNamedFloat(tw, "BC", CathodicSlope);
				ValueTextHelper.WriteNamedFloat(tw, "WEIGHT", Weight);
			}
			// OCP values are also written for ImpedimetricMethod instances, even when the
			// corrosion group above is skipped.
			if (SupportsCorrosion || this is ImpedimetricMethod)
			{
				ValueTextHelper.WriteNamedInt(tw, "OCPMODE", OCPmode);
				ValueTextHelper.WriteNamedFloat(tw, "OCPSTABILITY", OCPStabilityCriterion);
				ValueTextHelper.WriteNamedFloat(tw, "OCPMAXOCPTIME", OCPMaxOCPTime);
			}
			if (ConcentrationUnit != null)
			{
				ValueTextHelper.WriteTagged(tw, "meth");
				ValueTextHelper.WriteNamedText(tw, "concunit", ConcentrationUnit.Serialize());
			}
			// PolyEmStat writes its own settings into the same writer at this point in the
			// sequence.
			if (PolyEmStat != null)
			{
				PolyEmStat.WriteSettings(tw);
			}
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedText(tw, "ROEname", ReferenceElectrodeName);
			ValueTextHelper.WriteNamedFloat(tw, "ROEpotential", ReferenceElectrodeOffset);
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedInt(tw, "CR_BiPot_RANGING", BipotRanging.GetMinimumLog());
			ValueTextHelper.WriteNamedInt(tw, "CR_BiPot_RANGING_STEPWISE", BipotRanging.GetMaximumLog());
			ValueTextHelper.WriteNamedInt(tw, "CR_BiPot_FINALVALUE", BipotRanging.GetStartLog());
			ValueTextHelper.WriteNamedInt(tw, "CR_BiPot_MIN", (int)BipotRanging.MinimumCurrentRange.CRbyte);
			ValueTextHelper.WriteNamedInt(tw, "CR_BiPot_MAX", (int)BipotRanging.MaximumCurrentRange.CRbyte);
			ValueTextHelper.WriteNamedInt(tw, "CR_BiPot_START", (int)BiPotCR.CRbyte);
			ValueTextHelper.WriteNamedInt(tw, "BiPot_Mode", (int)BipotModePS);
			ValueTextHelper.WriteNamedInt(tw, "BiPot_IMode", (int)EMode);
			ValueTextHelper.WriteNamedBool(tw, "BiPot_Is_Master", IsMainWE);
			ValueTextHelper.WriteNamedInt(tw, "BiPot_DefXArrayType", (int)DefaultXArrayTypeBipotPotential);
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedBool(tw, "USEIR", UseIRDropComp);
			ValueTextHelper.WriteNamedFloat(tw, "IRDROP", IRDropCompRes);
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedBool(tw, "SAVEONDEVICE", SaveOnDevice);
			ValueTextHelper.WriteNamedInt(tw, "PGSTATMODE", (int)PGStatMode);
			ValueTextHelper.WriteNamedBool(tw, "OVERRIDE_PGSTATMODE", OverridePGStatMode);
			ValueTextHelper.WriteNamedInt(tw, "SELECTED_CHANNEL", (int)SelectedPotentiostatChannel);
			ValueTextHelper.WriteNamedBool(tw, "OVERRIDE_POTRANGE", OverridePotentialRange);
			ValueTextHelper.WriteNamedFloat(tw, "OVERRIDE_POTRANGE_MIN", OverridePotentialRangeMin);
			ValueTextHelper.WriteNamedFloat(tw, "OVERRIDE_POTRANGE_MAX", OverridePotentialRangeMax);
			ValueTextHelper.WriteNamedBool(tw, "OVERRIDE_BANDWIDTH", OverrideBandwidth);
			ValueTextHelper.WriteNamedFloat(tw, "BANDWIDTH", Bandwidth);
			ValueTextHelper.WriteTagged(tw, "meth");
			ValueTextHelper.WriteNamedBool(tw, "USE_TRIGGER_ONEQUIL", UseTriggerOnEquil);
			ValueTextHelper.WriteNamedBool(tw, "USE_TRIGGER_ONSTART", UseTriggerOnStart);
			ValueTextHelper.WriteNamedBool(tw, "USE_TRIGGER_ONFINISH", UseTriggerOnFinish);
			ValueTextHelper.WriteNamedBool(tw, "USE_TRIGGER_ONDELAY", UseTriggerOnDelay);
			ValueTextHelper.WriteNamedInt(tw, "TRIGGER_ONEQUIL", TriggerValueOnEquil);
			ValueTextHelper.WriteNamedInt(tw, "TRIGGER_ONSTART", TriggerValueOnStart);
			ValueTextHelper.WriteNamedInt(tw, "TRIGGER_ONFINISH", TriggerValueOnFinish);
			ValueTextHelper.WriteNamedInt(tw, "TRIGGER_ONDELAY", TriggerValueOnDelay);
			ValueTextHelper.WriteNamedFloat(tw, "TRIGGER_DELAYPERIOD", TriggerDelayPeriod);
			ValueTextHelper.WriteTagged(tw, "meth");
			// Every '=' in Overrides is written as '>', so the stored text holds no '='. A null
			// Overrides throws here.
			ValueTextHelper.WriteNamedText(tw, "OVERRIDES", Overrides.Replace('=', '>'));
			// Technique-specific fields always come last, after every common group.
			SerializeTechniqueSpecific(tw);
		}

		/// <summary>
		/// The base version writes only the optional limit groups, each only when its Use flag is
		/// set. Derived methods can override this to add more.
		/// </summary>
		public virtual void SerializeTechniqueSpecific(TextWriter tw)
		{
			if (UseLimitMaxValue)
			{
				ValueTextHelper.WriteTagged(tw, "meth");
				ValueTextHelper.WriteNamedBool(tw, "HASFIELD_LIMITMAX", true);
				ValueTextHelper.WriteNamedFloat(tw, "FIELD_LIMITMAX", LimitMaxValue);
			}
			if (UseLimitMinValue)
			{
				ValueTextHelper.WriteTagged(tw, "meth");
				ValueTextHelper.WriteNamedBool(tw, "HASFIELD_LIMITMIN", true);
				ValueTextHelper.WriteNamedFloat(tw, "FIELD_LIMITMIN", LimitMinValue);
			}
		}
	}
}
