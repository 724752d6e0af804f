/*
 * Wraps a user-written MethodSCRIPT text as a measurement technique, with fixed plot bounds,
 * timings and capability answers instead of computed ones. The script passes through the
 * MethodScript setter, which normalizes line endings; ToMethodScript hands that text to
 * RawMethodScript, and the two receive methods build a MethodScriptSandboxMeasurement from this
 * technique. SerializeTechniqueSpecific writes the script as base64 of its UTF-8 bytes, followed
 * by the signal and three groups of custom-unit settings. DeSerializeTechniqueSpecific reads the
 * same keys back line by line. Validate checks how the script starts and ends, and flags scripts
 * containing "Ldp".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using Buffer = CalnoRen.Comm.Buffer;

namespace CalnoRen.Techniques
	{
	/// <summary>
	/// Technique for providing 'raw' MethodSCRIPT string
	/// </summary>
	public class MethodScriptSandbox : Method, ILevelPeakSignal
		{
		public const int TechniqueNumber = 19;

		/// <summary>
		/// Assigns the script through the property rather than the field, so the text is never null
		/// when Validate calls StartsWith and EndsWith on it.
		/// </summary>
		public MethodScriptSandbox() : base(TechniqueNumber)
			{
			Ranging = new AutoRanging();
			RangingPotential = new FixedPotentialRange();
			MethodScript = string.Empty;
			}

		string methodscript;

		float beginVoltage = 0f;

		/// <summary>
		/// Replaces the platform line ending with "\n", so on a platform whose NewLine is "\r\n",
		/// "e\r\nQt\r\n" is stored as "e\nQt\n"; where NewLine is already "\n" any "\r\n" survives,
		/// which is why Validate also handles an "e\r\n" prefix. Assigning null throws, because
		/// Replace is called on the value.
		/// </summary>
		public string MethodScript { get => methodscript; set => SetField(ref methodscript, value.Replace(Environment.NewLine, "\n"), () => MethodScript); }

		/// <summary>
		/// The OCP mode always reads 0, and the setter discards whatever is assigned.
		/// </summary>
		public override int OCPmode { get => 0; set { } }

		/// <summary>
		/// The four axis bounds are fixed at -1 and 1 and do not depend on the script.
		/// </summary>
		public override float XLeft => -1;

		public override float XRight => 1;

		public override float YBottom => -1;

		public override float YTop => 1;

		public override CurveDirection XDirection => throw new NotImplementedException();

		public override CurveDirection YDirection => throw new NotImplementedException();

		/// <summary>
		/// Begin potential is kept only in beginVoltage, which starts at 0.
		/// </summary>
		public override float BeginPotential { get => beginVoltage; set => beginVoltage = value; }

		/// <summary>
		/// The estimated duration is reported as 0, and hardware sync and device storage are
		/// reported as unsupported for every device.
		/// </summary>
		public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab) => 0;

		public override bool SupportsHWSync(DeviceCapabilities capabilities) => false;

		public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities) => false;

		protected override float DefaultBandwidth => 0f;

		public override string ToString() => Name;

		public override string ToShortString() => ShortName;

		public override string GetMethodID() => MethodID;

		/// <summary>
		/// Read once per instance from the localization resources; Validate and
		/// MSMaxDataRateOrBandwidthErrorMessage both reuse it.
		/// </summary>
		private readonly string msdefaultmessage = Resources.LocalizationPSCore.MethodScriptSandMSGenDefault;

		public const string Name = "MethodSCRIPT Sandbox";

		public const string ShortName = "MS";

		public const string MethodID = "ms";

		public override float GetPointsPerSecond(DeviceCapabilities capabilities = null) => throw new NotImplementedException();

		public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
			{
			// The script text goes to RawMethodScript as stored, after newline normalization, with
			// the editor flag passed through.
			MethodScript m = new RawMethodScript(capabilities, MethodScript, forEditor);
			return m;
			}

		protected override float GetResponseTime(DeviceCapabilities capabilities) => throw new NotImplementedException();

		public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Buffer measBuff = null)
			{
			ActiveMeasurement m = new MethodScriptSandboxMeasurement(c, this, muxChannel, measType, measBuff);
			return m;
			}

		/// <summary>
		/// Unlike the synchronous overload, this one awaits RunMeasurementTaskAsync, so the caller
		/// gets the measurement only after that task finishes.
		/// </summary>
		public async override Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Buffer measBuff = null, TaskBarrier taskBarrier = null)
			{
			ActiveMeasurement m = new MethodScriptSandboxMeasurement(c, this, muxChannel, measType, measBuff, taskBarrier);
			await ((MethodScriptSandboxMeasurement)m).RunMeasurementTaskAsync();
			return m;
			}

		public override void SerializeTechniqueSpecific(TextWriter tw)
			{
			base.SerializeTechniqueSpecific(tw);
			ValueTextHelper.WriteTagged(tw, "TECH=ms");
			// Base64 keeps the script on a single line; DeSerializeTechniqueSpecific reads with
			// ReadLine, so raw newlines inside the script would split it across keys.
			byte[] ba = Encoding.UTF8.GetBytes(MethodScript);
			string b64 = Convert.ToBase64String(ba);
			ValueTextHelper.WriteNamedText(tw, "MS_METHODSCRIPT", b64);
			// The signal is stored as its integer value and cast back to enumSignal when read.
			ValueTextHelper.WriteNamedInt(tw, "MS_SIGNAL", (int)Signal);
			ValueTextHelper.WriteNamedBool(tw, "MS_OVRR_U_OF_AS", OverrideUnitForASVarType);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AS_U", CustomUnitASVarTypeUnit);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AS_Q", CustomUnitASVarTypeQuantity);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AS_S", CustomUnitASVarTypeSymbol);
			ValueTextHelper.WriteNamedBool(tw, "MS_CUST_U_AS_SI", CustomUnitASVarTypeUseSIPrefixes);
			ValueTextHelper.WriteNamedBool(tw, "MS_OVRR_U_OF_AT", OverrideUnitForATVarType);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AT_U", CustomUnitATVarTypeUnit);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AT_Q", CustomUnitATVarTypeQuantity);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AT_S", CustomUnitATVarTypeSymbol);
			ValueTextHelper.WriteNamedBool(tw, "MS_CUST_U_AT_SI", CustomUnitATVarTypeUseSIPrefixes);
			ValueTextHelper.WriteNamedBool(tw, "MS_OVRR_U_OF_AU", OverrideUnitForAUVarType);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AU_U", CustomUnitAUVarTypeUnit);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AU_Q", CustomUnitAUVarTypeQuantity);
			ValueTextHelper.WriteNamedText(tw, "MS_CUST_U_AU_S", CustomUnitAUVarTypeSymbol);
			ValueTextHelper.WriteNamedBool(tw, "MS_CUST_U_AU_SI", CustomUnitAUVarTypeUseSIPrefixes);
			}

		public override void DeSerializeTechniqueSpecific(string contents)
			{
			// The base class parses its own keys first; this loop then scans every line, so
			// unknown keys fall through the switch and a repeated key leaves its last value.
			base.DeSerializeTechniqueSpecific(contents);
			string key = string.Empty;
			string value = string.Empty;
			StringReader reader = new StringReader(contents);
			while (reader.Peek() > -1)
				{
				string st = reader.ReadLine();
				ValueTextHelper.SplitKeyValue(st, ref key, ref value);
				switch (key)
					{
					case "MS_METHODSCRIPT":
						// A value that is not valid base64 makes FromBase64String throw; the
						// decoded text goes through the MethodScript setter and is normalized
						// again.
						byte[] ba = Convert.FromBase64String(value);
						MethodScript = Encoding.UTF8.GetString(ba);
						break;
					case "MS_SIGNAL":
						// The integer is cast to the enum without a range check, so a number
						// outside the defined members is kept as is.
						Signal = (enumSignal)ValueTextHelper.ParseInt(value);
						break;
					case "MS_OVRR_U_OF_AS":
						OverrideUnitForASVarType = ValueTextHelper.ParseBool(value);
						break;
					case "MS_CUST_U_AS_U":
						CustomUnitASVarTypeUnit = value;
						break;
					case "MS_CUST_U_AS_Q":
						CustomUnitASVarTypeQuantity = value;
						break;
					case "MS_CUST_U_AS_S":
						CustomUnitASVarTypeSymbol = value;
						break;
					case "MS_CUST_U_AS_SI":
						CustomUnitASVarTypeUseSIPrefixes = ValueTextHelper.ParseBool(value);
						break;
					case "MS_OVRR_U_OF_AT":
						OverrideUnitForATVarType = ValueTextHelper.ParseBool(value);
						break;
					case "MS_CUST_U_AT_U":
						CustomUnitATVarTypeUnit = value;
						break;
					case "MS_CUST_U_AT_Q":
						CustomUnitATVarTypeQuantity = value;
						break;
					case "MS_CUST_U_AT_S":
						CustomUnitATVarTypeSymbol = value;
						break;
					case "MS_CUST_U_AT_SI":
						CustomUnitATVarTypeUseSIPrefixes = ValueTextHelper.ParseBool(value);
						break;
					case "MS_OVRR_U_OF_AU":
						OverrideUnitForAUVarType = ValueTextHelper.ParseBool(value);
						break;
					case "MS_CUST_U_AU_U":
						CustomUnitAUVarTypeUnit = value;
						break;
					case "MS_CUST_U_AU_Q":
						CustomUnitAUVarTypeQuantity = value;
						break;
					case "MS_CUST_U_AU_S":
						CustomUnitAUVarTypeSymbol = value;
						break;
					case "MS_CUST_U_AU_SI":
						CustomUnitAUVarTypeUseSIPrefixes = ValueTextHelper.ParseBool(value);
						break;
					}
				}
			}

		protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
			{
			// Every problem found is added to the list; the checks do not stop at the first error.
			List<MethodError>? errors = new List<MethodError>();

			// A capabilities object that is not MethodScriptDeviceCapabilities, including null,
			// produces the default message.
			if (capab as MethodScriptDeviceCapabilities == null)
				{
				errors.Add(new MethodError(msdefaultmessage, enumTechniqueParameter.None, true));
				}
			// For "\n" scripts the text must end with a blank line followed by "Qt\n": "e\nwait
			// 1\n\nQt\n" passes, while "e\nwait 1\n" gets an error.
			if (MethodScript.StartsWith("e\n"))
				{
				if (!MethodScript.EndsWith("\n\nQt\n") || MethodScript.EndsWith("\n\n"))
					{
					errors.Add(new MethodError(Resources.LocalizationPSCore.MethodScriptSandment, enumTechniqueParameter.None, true));
					}
				}
			else if (MethodScript.StartsWith("e\r\n"))
				{
				if (MethodScript.EndsWith("\n\nQt\n"))
					{
					errors.Add(new MethodError(Resources.LocalizationPSCore.MethodScriptSandmentMixed, enumTechniqueParameter.None, false));
					}
				else if (!MethodScript.EndsWith("\r\n\r\n") && (!MethodScript.EndsWith("\r\n")))
					{
					errors.Add(new MethodError(Resources.LocalizationPSCore.MethodScriptSandment, enumTechniqueParameter.None, true));
					}
				}
			else
				{
				// Anything else, including the empty script set by the constructor, gets the
				// prefix error.
				errors.Add(new MethodError(Resources.LocalizationPSCore.MethodScriptSandmentPrefix, enumTechniqueParameter.None, true));
				}
			// This check runs whatever the prefix result, and matches "Ldp" anywhere in the text.
			if (MethodScript.Contains("Ldp"))
				{
				errors.Add(new MethodError(Resources.LocalizationPSCore.MethodScriptSandmentLdpPeak, enumTechniqueParameter.None, false));
				}
			return errors;
			}

		/// <summary>
		/// No default MethodSCRIPT variables are supplied; callers receive null.
		/// </summary>
		protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters) => null!;

		protected override float GetSampleProcessingWindow() => 0f;

		protected override float ConvertedMaxSamplingRate(float originalRate) => 0f;

		protected override string MSMaxDataRateOrBandwidthErrorMessage => msdefaultmessage;

		/// <summary>
		/// The signal starts as Peak until set or deserialized.
		/// </summary>
		enumSignal signal = enumSignal.Peak;

		/// <summary>
		/// Each of the AS, AT and AU groups holds a unit, quantity, symbol, an override flag and an
		/// SI-prefix flag; the strings start null, the override flags false, and the SI-prefix
		/// flags true.
		/// </summary>
		string customUnitASVarTypeUnit;
		string customUnitASVarTypeQuantity;
		string customUnitASVarTypeSymbol;
		bool overrideUnitForASVarType;
		bool customUnitASVarTypeUseSIPrefixes = true;

		string customUnitATVarTypeUnit;
		string customUnitATVarTypeQuantity;
		string customUnitATVarTypeSymbol;
		bool overrideUnitForATVarType;
		bool customUnitATVarTypeUseSIPrefixes = true;

		string customUnitAUVarTypeUnit;
		string customUnitAUVarTypeQuantity;
		string customUnitAUVarTypeSymbol;
		bool overrideUnitForAUVarType;
		bool customUnitAUVarTypeUseSIPrefixes = true;

		/// <summary>
		/// Every property below writes through SetField with its own backing field, and each is
		/// saved and restored under its MS_ key.
		/// </summary>
		public enumSignal Signal { get => signal; set => SetField(ref signal, value, () => Signal); }

		public string CustomUnitASVarTypeUnit { get => customUnitASVarTypeUnit; set => SetField(ref customUnitASVarTypeUnit, value, () => CustomUnitASVarTypeUnit); }

		public string CustomUnitASVarTypeQuantity { get => customUnitASVarTypeQuantity; set => SetField(ref customUnitASVarTypeQuantity, value, () => CustomUnitASVarTypeQuantity); }

		public string CustomUnitASVarTypeSymbol { get => customUnitASVarTypeSymbol; set => SetField(ref customUnitASVarTypeSymbol, value, () => CustomUnitASVarTypeSymbol); }

		public bool OverrideUnitForASVarType { get => overrideUnitForASVarType; set => SetField(ref overrideUnitForASVarType, value, () => OverrideUnitForASVarType); }

		public bool CustomUnitASVarTypeUseSIPrefixes { get => customUnitASVarTypeUseSIPrefixes; set => SetField(ref customUnitASVarTypeUseSIPrefixes, value, () => CustomUnitASVarTypeUseSIPrefixes); }

		public string CustomUnitATVarTypeUnit { get => customUnitATVarTypeUnit; set => SetField(ref customUnitATVarTypeUnit, value, () => CustomUnitATVarTypeUnit); }

		public string CustomUnitATVarTypeQuantity { get => customUnitATVarTypeQuantity; set => SetField(ref customUnitATVarTypeQuantity, value, () => CustomUnitATVarTypeQuantity); }

		public string CustomUnitATVarTypeSymbol { get => customUnitATVarTypeSymbol; set => SetField(ref customUnitATVarTypeSymbol, value, () => CustomUnitATVarTypeSymbol); }

		public bool OverrideUnitForATVarType { get => overrideUnitForATVarType; set => SetField(ref overrideUnitForATVarType, value, () => OverrideUnitForATVarType); }

		public bool CustomUnitATVarTypeUseSIPrefixes { get => customUnitATVarTypeUseSIPrefixes; set => SetField(ref customUnitATVarTypeUseSIPrefixes, value, () => CustomUnitATVarTypeUseSIPrefixes); }

		public string CustomUnitAUVarTypeUnit { get => customUnitAUVarTypeUnit; set => SetField(ref customUnitAUVarTypeUnit, value, () => CustomUnitAUVarTypeUnit); }

		public string CustomUnitAUVarTypeQuantity { get => customUnitAUVarTypeQuantity; set => SetField(ref customUnitAUVarTypeQuantity, value, () => CustomUnitAUVarTypeQuantity); }

		public string CustomUnitAUVarTypeSymbol { get => customUnitAUVarTypeSymbol; set => SetField(ref customUnitAUVarTypeSymbol, value, () => CustomUnitAUVarTypeSymbol); }

		public bool OverrideUnitForAUVarType { get => overrideUnitForAUVarType; set => SetField(ref overrideUnitForAUVarType, value, () => OverrideUnitForAUVarType); }

		public bool CustomUnitAUVarTypeUseSIPrefixes { get => customUnitAUVarTypeUseSIPrefixes; set => SetField(ref customUnitAUVarTypeUseSIPrefixes, value, () => CustomUnitAUVarTypeUseSIPrefixes); }
		}
	}
