/*
 * Configures a galvanostatic stripping measurement that starts at the deposition potential and
 * applies a stripping current until the end potential or the measurement time is reached. It
 * validates those settings against device capabilities and encodes them into two indexed or keyed
 * device formats or a MethodSCRIPT. It also writes them to and reads them from tagged text, and
 * creates the measurement objects that receive data. The stored current istrip, the applied
 * current range and the original current range act as one piece of state. The Istrip getter
 * rescales the stored current whenever the applied range differs from the original range. Each
 * setter decides whether that baseline moves. The sign of end potential minus deposition potential
 * sets the current direction in both device encodings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;

namespace CalnoRen.Techniques
{
  /// <summary>
  /// Class for measuring ChronoPotStripping measurements.
  /// </summary>
  public class ChronoPotStripping : ScanMethod, IPotentiometric
  {
    /// <summary>
    /// Separate from the base EquilibrationTime, which this class pins to zero.
    /// </summary>
    private float gEquilibrationTime;
    private float measurementTime;
    private float endPotential;
    /// <summary>
    /// Starts at cr1uA, the lowest range that Validate accepts.
    /// </summary>
    private CurrentRange appliedCurrentRange = new CurrentRange(CurrentRanges.cr1uA);
    /// <summary>
    /// Null means no baseline range is recorded, so the Istrip getter returns istrip without
    /// rescaling.
    /// </summary>
    private CurrentRanges? originalAppliedCurrentRange = new CurrentRanges?();
    private float istrip;
    public const int TechniqueNumber = 6;
    public const string Name = "Stripping Chronopotentiometry";
    public const string ShortName = "SCP";
    public const string MethodID = "scp";
    /// <summary>
    /// Looked up once per instance and returned unchanged by MSMaxDataRateOrBandwidthErrorMessage.
    /// </summary>
    private readonly string maxDataRateBwErrMsg = StringTable.Get(-932516040);

    /// <summary>Creates new instance of ChrommpotStripping.</summary>
    public ChronoPotStripping()
      : base(TechniqueNumber)
    {
      // Auto ranging is built with a null range list and a fixed potential range. The default plot
      // is potential on X against the dt/dE array on Y, and the method is flagged galvanostatic.
      this.Ranging = new AutoRanging((List<CurrentRange>) null);
      this.RangingPotential = new FixedPotentialRange();
      DefaultXAxis = DataArrayType.Potential;
      DefaultYAxis = DataArrayType.InverseDerative_dtdE;
      this.MethodIsGalvanostatic = true;
    }

    /// <summary>Gets a its equilibration time.</summary>
    /// <value>The equilibration time in Seconds</value>
    public float GEquilibrationTime
    {
      get
      {
        return this.gEquilibrationTime;
      }
      set
      {
        // SetField stores the value and raises the change notification for this property.
        this.SetField<float>(ref this.gEquilibrationTime, value, (Expression<Func<float>>) (() => this.GEquilibrationTime));
      }
    }

    /// <summary>Not supported, stripping chronopotentiometry has a separate equilibration time</summary>
    public override float EquilibrationTime
    {
      get
      {
        // Always reads zero, and the setter discards values, so any equilibration the base class
        // schedules from this property is skipped. GEquilibrationTime holds the real value.
        return 0.0f;
      }
      set
      {
      }
    }

    /// <summary>
    /// Returns <see cref="F:CalnoRen.Techniques.Method.RangingTypes.None" />.
    /// </summary>
    public override Method.RangingTypes RangingType
    {
      get
      {
        return Method.RangingTypes.None;
      }
    }

    /// <summary>Not supported</summary>
    public override int OCPmode
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    /// <summary>Returns true.</summary>
    public override bool SupportsHoldDuringMeasurement
    {
      get
      {
        return true;
      }
    }

    /// <summary>Returns false</summary>
    public override bool SupportsHWSync(DeviceCapabilities capabilities)
    {
      // Hardware sync is reported unsupported for every device.
      return false;
    }

    protected override float GetSampleProcessingWindow()
    {
      return 0.0f;
    }

    /// <summary>
    /// Maps six MethodSCRIPT variables in a fixed order to scan array types 0 to 5. All of them are
    /// primary arrays, and each uses plot array type 0.
    /// </summary>
    protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(
      MethodScriptParameters parameters)
    {
      return (IEnumerable<(string param, bool primaryArray, int scanArrayType, int plotArrayType)>) new List<(string param, bool primaryArray, int scanArrayType, int plotArrayType)>()
      {
        (parameters.PotentialVariable, true, 0, 0),
        (parameters.CurrentVariable, true, 1, 0),
        (parameters.AdditionalTimeDomainArray, true, 2, 0),
        (parameters.Index2Variable, true, 3, 0),
        (parameters.ExtraVariable, true, 4, 0),
        (parameters.ExtraVariable2, true, 5, 0)
      };
    }

    protected override IEnumerable<MethodError> ValidateMaxSamplingRate(
      MethodScriptDeviceCapabilities msCapab,
      bool isVersusOCPStep)
    {
      // An empty list means this technique never reports a sampling-rate error.
      return (IEnumerable<MethodError>) new List<MethodError>();
    }

    /// <summary>
    /// Returns the PGStat mode required for performing this measurement.
    /// </summary>
    public override MethodScript.PGStatModes PGStatMode
    {
      get
      {
        return MethodScript.PGStatModes.HighSpeed;
      }
    }

    /// <summary>
    /// Returns <see cref="F:CalnoRen.Techniques.Method.RangingTypes.Both" /> for MethodSCRIPT devices,
    /// otherwise returns the <see cref="P:CalnoRen.Techniques.ChronoPotStripping.RangingType" />.
    /// </summary>
    public override Method.RangingTypes SupportedRangingType(DeviceCapabilities capabilities)
    {
      // Only MethodSCRIPT capabilities widen ranging to Both. Other devices get None from
      // RangingType.
      return capabilities is MethodScriptDeviceCapabilities ? Method.RangingTypes.Both : this.RangingType;
    }

    /// <summary>Gets X-axis minimum value</summary>
    public override float XLeft
    {
      get
      {
        // The plot runs from the deposition potential to the end potential, and XDirection follows
        // the same pair.
        return this.DepositionPotential;
      }
    }

    /// <summary>Gets X-axis maximum value</summary>
    public override float XRight
    {
      get
      {
        return this.EndPotential;
      }
    }

    /// <summary>Gets Y-axis minimum value</summary>
    public override float YBottom
    {
      get
      {
        return 0.0f;
      }
    }

    /// <summary>Gets Y-axis maximum value</summary>
    public override float YTop
    {
      get
      {
        return 1f;
      }
    }

    public override float BeginPotential
    {
      get
      {
        // Reading or writing this throws in both directions. The deposition potential acts as the
        // start potential in this technique.
        throw new NotSupportedException();
      }
      set
      {
        throw new NotSupportedException();
      }
    }

    /// <summary>Gets or sets the applied current range.</summary>
    public CurrentRange AppliedCurrentRange
    {
      get
      {
        return this.appliedCurrentRange;
      }
      set
      {
        // A non-null assignment records the range derived from its CR byte as the new baseline, so
        // the Istrip getter stops rescaling. Assigning null keeps the previous baseline.
        this.OriginalAppliedCurrentRange = value != (CurrentRange) null ? new CurrentRanges?(CurrentRange.GetCRfromCRByte(value.CRbyte)) : this.OriginalAppliedCurrentRange;
        this.SetField<CurrentRange>(ref this.appliedCurrentRange, value, (Expression<Func<CurrentRange>>) (() => this.AppliedCurrentRange));
      }
    }

    /// <summary>
    /// Use to set the <see cref="P:CalnoRen.Techniques.ChronoPotStripping.AppliedCurrentRange" /> without triggering the <see cref="E:CalnoRen.Serializable.OnPropertyChanged" />.
    ///  </summary>
    public void SetAppliedCurrentRangeSilent(CurrentRange range)
    {
      // Writes only the field and leaves OriginalAppliedCurrentRange untouched. If the range
      // changes, later Istrip reads are rescaled against the old baseline.
      this.appliedCurrentRange = range;
    }

    /// <summary>Gets or sets the originally set applied current range.</summary>
    public CurrentRanges? OriginalAppliedCurrentRange
    {
      get
      {
        return this.originalAppliedCurrentRange;
      }
      set
      {
        this.originalAppliedCurrentRange = value;
      }
    }

    /// <summary>
    /// Sets compatible applied current range based on the device's capabilities.
    /// </summary>
    /// <remarks><inheritdoc cref="M:CalnoRen.Techniques.PotentiometricExtensions.DetermineOptimalAppliedCurrentRange(CalnoRen.Techniques.IPotentiometric,System.Single[],CalnoRen.Devices.DeviceCapabilities)" /></remarks>
    public void SetCompatibleAppliedRangeSilent(DeviceCapabilities capabilities)
    {
      // Uses the raw istrip field rather than the rescaled Istrip, passed as a one-element array.
      // Like SetAppliedCurrentRangeSilent, it does not move the baseline range.
      this.appliedCurrentRange = this.DetermineOptimalAppliedCurrentRange(new float[1]
      {
        this.istrip
      }, capabilities);
    }

    /// <summary>
    /// Sets compatible applied current range based on the device's capabilities.
    /// Triggers the <see cref="E:CalnoRen.Serializable.OnPropertyChanged" /> event.
    /// </summary>
    /// <remarks><inheritdoc cref="M:CalnoRen.Techniques.PotentiometricExtensions.DetermineOptimalAppliedCurrentRange(CalnoRen.Techniques.IPotentiometric,System.Single[],CalnoRen.Devices.DeviceCapabilities)" /></remarks>
    public void SetCompatibleAppliedRange(DeviceCapabilities capabilities)
    {
      // Raises the change notification for AppliedCurrentRange only after the silent update has
      // set the field.
      this.SetCompatibleAppliedRangeSilent(capabilities);
      this.OnPropertyChanged<CurrentRange>((Expression<Func<CurrentRange>>) (() => this.AppliedCurrentRange));
    }

    /// <summary>Gets x-axis curve direction (how the curve will be generated)</summary>
    public override CurveDirection XDirection
    {
      get
      {
        // Equal potentials count as Ascending. Validate rejects a step smaller than the DAC
        // resolution.
        return this.DepositionPotential > this.EndPotential ? CurveDirection.Descending : CurveDirection.Ascending;
      }
    }

    /// <summary>Gets y-axis curve direction (how the curve will be generated)</summary>
    public override CurveDirection YDirection
    {
      get
      {
        return CurveDirection.Ascending;
      }
    }

    /// <summary>Not supported</summary>
    public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities)
    {
      return false;
    }

    /// <summary>
    /// Returns the maximum estimated measurement duration to complete a measurement.
    /// </summary>
    /// <param name="capab">The device capabilities, which can affect the measurement speed.</param>
    /// <param name="withLevelStageOverhead">Sets if to include level stage overhead estimation.</param>
    public override float GetMaximumEstimatedMeasurementDuration(
      DeviceCapabilities capab,
      bool withLevelStageOverhead = false)
    {
      // Adds MeasurementTime to PretreatmentDuration, and withLevelStageOverhead is ignored. For
      // example, 60 s of pretreatment and a 10 s measurement give 70 s.
      return this.GetMinimumEstimatedMeasurementDuration(capab) + this.MeasurementTime;
    }

    /// <summary>
    /// Gets or sets the measurement time.
    /// </summary>
    /// <value>In Seconds</value>
    [ScriptOverridable("MeasurementTime", "s")]
    public float MeasurementTime
    {
      get
      {
        return this.measurementTime;
      }
      set
      {
        this.SetField<float>(ref this.measurementTime, value, (Expression<Func<float>>) (() => this.MeasurementTime));
      }
    }

    /// <summary>
    /// Gets or sets the chronopotentiometry's end potential.
    /// </summary>
    /// <value>In Volts</value>
    [ScriptOverridable("EndPotential", "s")]
    public float EndPotential
    {
      get
      {
        return this.endPotential;
      }
      set
      {
        this.SetField<float>(ref this.endPotential, value, (Expression<Func<float>>) (() => this.EndPotential));
      }
    }

    /// <summary>Gets or sets the current value for anodic stripping.</summary>
    /// <remarks><para>Use the <see cref="P:CalnoRen.Techniques.ChronoPotStripping.AppliedCurrentRange" /> with the <see cref="M:CalnoRen.Techniques.PotentiometricExtensions.DetermineOptimalAppliedCurrentRange(CalnoRen.Techniques.IPotentiometric,System.Single[],CalnoRen.Devices.DeviceCapabilities)" /> to determine the optimal current range.</para></remarks>
    /// <value>In Ampere</value>
    public float Current
    {
      get
      {
        // Reads through Istrip, so this value is already rescaled for the applied range.
        return this.Istrip;
      }
      set
      {
        this.Istrip = value;
      }
    }

    /// <summary>Gets or sets the stripping current.</summary>
    /// <value>In Ampere</value>
    [ScriptOverridable("Istrip", "Stripping current", "s")]
    public float Istrip
    {
      get
      {
        // num is the log10 of the baseline range factor, or NaN when no baseline exists.
        float num = this.OriginalAppliedCurrentRange.HasValue ? (float) Math.Log10((double) CurrentRange.GetCRFactor(this.OriginalAppliedCurrentRange.Value)) : float.NaN;
        // The stored current is scaled by originalFactor / appliedFactor, computed through
        // logarithms. For example, a baseline factor of 1e-6 and an applied factor of 1e-5 give
        // 10^(-6 - (-5)) = 0.1, so a stored 2e-6 reads as 2e-7. With no baseline, or with matching
        // CR bytes, istrip is returned unchanged.
        return !float.IsNaN(num) && (int) this.AppliedCurrentRange.CRbyte != (int) CurrentRange.GetCRByte(this.OriginalAppliedCurrentRange.Value) ? this.istrip * (float) Math.Pow(10.0, (double) num - Math.Log10((double) this.AppliedCurrentRange.Factor)) : this.istrip;
      }
      set
      {
        // When the applied range differs from the baseline, the baseline is moved to the applied
        // range first. The new value is then taken as expressed in that range, and the next read
        // returns it unscaled.
        if (this.OriginalAppliedCurrentRange.HasValue && (int) this.AppliedCurrentRange.CRbyte != (int) CurrentRange.GetCRByte(this.OriginalAppliedCurrentRange.Value))
          this.OriginalAppliedCurrentRange = new CurrentRanges?(CurrentRange.GetCRfromCRByte(this.AppliedCurrentRange.CRbyte));
        this.SetField<float>(ref this.istrip, value, (Expression<Func<float>>) (() => this.Istrip));
      }
    }

    public override string ToString()
    {
      return "Stripping Chronopotentiometry";
    }

    public override string ToShortString()
    {
      return "SCP";
    }

    public override string GetMethodID()
    {
      return "scp";
    }

    protected override void ToHex0(EncodedMethodV0 m)
    {
      base.ToHex0(m);
      // Byte 8 and the flag set below are fixed values for this technique. The flag is set only
      // when a nonzero stripping current is configured.
      m[8] = (byte) 2;
      if (this.Istrip != 0.0)
      {
        m.SetBool(64, 16384);
      }
      // MeasurementTime is divided by 17 and then by 0.0241509…, and the result is rounded to a
      // byte and capped at 255. For example, 10 s gives about 24.36, which becomes 24. Any time
      // above roughly 104.7 s saturates at 255.
      m[0] = Convert.ToByte(Math.Min((double) this.MeasurementTime / 17.0 / 0.024150943396226414, (double) byte.MaxValue));
      m[23] = (byte) this.AppliedCurrentRange.CRbyte;
      double num2 = (double) this.EndPotential;
      float depositionPotential = this.DepositionPotential;
      // Byte 22 is 1 when the end potential lies above the deposition potential, matching an
      // Ascending XDirection, and 0 otherwise.
      if (num2 > (double) depositionPotential)
        m[22] = (byte) 1;
      else
        m[22] = (byte) 0;
      // The current's sign follows the step direction. With deposition at -1.0 V and end at 0.2 V,
      // +Istrip is sent. If the potentials are equal, Math.Sign yields 0 and the sent current is
      // zero.
      m.SetAnalog(18, Math.Sign(this.EndPotential - this.DepositionPotential) * this.Istrip);
      m.SetAnalog(16, this.DepositionPotential);
      m.SetAnalogDiff(20, -0.001f);
      // Sent as twice the end potential plus 2.048. For example, an end potential of 0.5 V is
      // encoded as 3.048.
      m.SetAnalog(24, this.EndPotential * 2f + 2.048f);
    }

    protected override float GetResponseTime(DeviceCapabilities capabilities)
    {
      // Response time has no value for MethodSCRIPT devices. Older devices get a fixed 1E+06.
      if (capabilities is MethodScriptDeviceCapabilities)
        throw new NotImplementedException();
      return 1E+06f;
    }

    protected override void ToHex1(EncodedMethodV1 m)
    {
      // The technique-specific settings are written before the base call. The keys below are
      // written after it, so they are set last.
      this.ToHex1TechniqueSpecific(m);
      base.ToHex1(m);
      m.SetAnalog("p", this.DepositionPotential);
      m.SetAnalog("p2", this.EndPotential);
      m.SetInt8("r", (byte) this.AppliedCurrentRange.CRbyte);
      // The cast truncates, so 12.7 s is sent as 12. Validate's 1 to 255 s bounds keep the value
      // inside a byte.
      m.SetInt8("c10", (byte) this.MeasurementTime);
      // Uses the same direction sign as ToHex0, applied to the rescaled Istrip.
      m.SetAnalog("Istrip", (float) Math.Sign(this.EndPotential - this.DepositionPotential) * this.Istrip);
      // Only CalnoRen3 devices get this extra timing setting.
      if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
        m.SetInt8("t12", (byte) 48);
      // The settings below are only sent to CalnoRen4 devices.
      if (m.Capabilities.DeviceType != enumDeviceType.CalnoRen4)
        return;
      m.SetInt8("t2", (byte) 4);
      m.SetInt8("t3", (byte) 4);
      m.SetInt8("t18", (byte) 2);
      // All three gain settings below are derived from the 1 V potential range.
      m.SetInt8("r0", (byte) m.Capabilities.PotentialRangeToGainSetting(PotentialRanges.pr1V));
      m.SetInt8("r4", (byte) m.Capabilities.PotentialRangeToGainSetting(PotentialRanges.pr1V));
      m.SetInt8("r5", (byte) m.Capabilities.PotentialRangeToGainSetting(PotentialRanges.pr1V));
    }

    public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
    {
      return this.PretreatmentDuration;
    }

    protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
    {
      // Problems are collected into a list rather than thrown, so one call reports every failing
      // parameter. The base class errors are appended last.
      List<MethodError> methodErrorList1 = new List<MethodError>();
      float minPotential = capab.MinPotential;
      float maxPotential = capab.MaxPotential;
      // The end potential must lie within the device's potential limits, inclusive at both ends.
      if ((double) this.EndPotential > (double) maxPotential)
        methodErrorList1.Add(new MethodError("Invalid setting for parameter end potential, value must be equal to or smaller than: " + maxPotential.ToString("E3") + " V!", enumTechniqueParameter.EndPotential, true));
      if ((double) this.EndPotential < (double) minPotential)
        methodErrorList1.Add(new MethodError("Invalid setting for parameter end potential, value must be equal to or greater than: " + minPotential.ToString("E3") + " V!", enumTechniqueParameter.EndPotential, true));
      if ((double) this.MeasurementTime > 255.0)
        methodErrorList1.Add(new MethodError("Invalid Measurement Time setting. Value must be smaller than 255s", enumTechniqueParameter.RunTime, true));
      if ((double) this.MeasurementTime < 1.0)
        methodErrorList1.Add(new MethodError("Invalid Measurement Time setting. Value must be be greater than 1s", enumTechniqueParameter.RunTime, true));
      // On CalnoRen4 with CRbyte 7, the allowed current is halved. The else-if chain reports at
      // most one Istrip error, so a negative current is flagged only when no upper-limit error
      // applies. The check uses the rescaled Istrip.
      if (capab is CalnoRen4Capabilities && this.AppliedCurrentRange.CRbyte == (sbyte) 7 && (double) this.Istrip > (double) capab.MaxCurrent / 2.0)
        methodErrorList1.Add(new MethodError("For anodic stripping chronopotentiometry a maximum stripping current of I = " + (capab.MaxCurrent / 2f).ToString() + " A is possible.", enumTechniqueParameter.Istrip, true));
      else if ((double) this.Istrip > (double) capab.MaxCurrent)
        methodErrorList1.Add(new MethodError(string.Format("Istrip too high, value must be equal to or smaller than: {0}A", (object) capab.MaxCurrent), enumTechniqueParameter.Istrip, true));
      else if ((double) this.Istrip < 0.0)
        methodErrorList1.Add(new MethodError("Istrip too low, value must be greater than 0A", enumTechniqueParameter.Istrip, true));
      // Compares through the CurrentRange ordering operator and flags any range below 1 µA.
      if (this.AppliedCurrentRange < new CurrentRange(CurrentRanges.cr1uA))
        methodErrorList1.Add(new MethodError("The ability to make a chronopotentiometry measurement. The absolute minimum applied current range is 1 µA!", enumTechniqueParameter.Istrip, true));
      // The deposition time may not be shorter than the device's minimum online interval time.
      if ((double) this.DepositionTime < (double) capab.MinOnlineIntervalTime)
        methodErrorList1.Add(new MethodError("Invalid Parameter a setting, value must be equal or greater than the minimum online interval time.", enumTechniqueParameter.DepositionTime, true));
      // The distance between deposition and end potentials must be at least one DAC step. This
      // also catches equal potentials, which would send a zero current.
      if ((double) Math.Abs(this.DepositionPotential - this.EndPotential) < (double) capab.DACPotential.Resolution)
        methodErrorList1.Add(new MethodError("The potential step (|initial potential - end potential|) size must be greater than the dac resolution", enumTechniqueParameter.EndPotential, true));
      methodErrorList1.AddRange((IEnumerable<MethodError>) base.Validate(capab, isVersusOCP));
      return methodErrorList1;
    }

    protected override float ConvertedMaxSamplingRate(float originalRate)
    {
      // No conversion is applied, so the device rate is used as is.
      return originalRate;
    }

    protected override string MSMaxDataRateOrBandwidthErrorMessage
    {
      get
      {
        return this.maxDataRateBwErrMsg;
      }
    }

    public override ActiveMeasurement ReceiveMeasurement(
      ClientConnection c,
      int muxChannel,
      MeasType measType,
      CalnoRen.Comm.Buffer measBuff = null)
    {
      // The synchronous variant ignores measBuff, so it always builds a fresh measurement object.
      return (ActiveMeasurement) new ChronoPotStrippingMeasurement(c, (Method) this, muxChannel, measType);
    }

    public override async Task<ActiveMeasurement> ReceiveMeasurementAsync(
      ClientConnection c,
      int muxChannel,
      MeasType measType,
      CalnoRen.Comm.Buffer measBuff = null,
      TaskBarrier taskBarrier = null)
    {
      ChronoPotStrippingMeasurement measurement = new ChronoPotStrippingMeasurement(c, (Method) this, muxChannel, measType, taskBarrier);
      // The measurement task completes before the object is returned, so callers receive a
      // finished measurement.
      await measurement.RunMeasurementTaskAsync();
      return (ActiveMeasurement) measurement;
    }

    /// <exclude />
    public override float GetPointsPerSecond(DeviceCapabilities deviceCapabilities = null)
    {
      // Throws for every device, so callers must not depend on a points-per-second figure for this
      // technique.
      throw new NotImplementedException();
    }

    /// <exclude />
    public override void Serialize(TextWriter tw)
    {
      base.Serialize(tw);
      ValueTextHelper.WriteTagged(tw, "ChronopotImplementationIdentifier");
      ValueTextHelper.WriteNamedFloat(tw, "EndPotential (V)", this.EndPotential);
      ValueTextHelper.WriteNamedFloat(tw, "RunTime (s)", this.MeasurementTime);
      ValueTextHelper.WriteNamedInt(tw, "CRbyte", (int) this.AppliedCurrentRange.CRbyte);
      // A null baseline is written as -1, which Deserialize maps back to null.
      ValueTextHelper.WriteNamedInt(tw, "OriginalCurrentRange", this.OriginalAppliedCurrentRange.HasValue ? (int) this.OriginalAppliedCurrentRange.Value : -1);
      // The raw istrip field is written rather than the rescaled Istrip. Together with the saved
      // baseline, this reproduces the same getter result after loading.
      ValueTextHelper.WriteNamedFloat(tw, "Current (A)", this.istrip);
    }

    /// <exclude />
    public override void Deserialize(string contents)
    {
      base.Deserialize(contents);
      // str and Name are filled by reference on each SplitKeyValue call. Keys that are not listed
      // are skipped.
      string str = string.Empty;
      using (StringReader sr = new StringReader(contents))
      {
        string strLine = string.Empty;
        string Name = string.Empty;
        while (sr.Peek() > -1)
        {
          strLine = sr.ReadLine();
          ValueTextHelper.SplitKeyValue(strLine, ref Name, ref str);
          switch (Name)
          {
            case "EndPotential (V)":
              this.EndPotential = ValueTextHelper.ParseFloat(str);
              continue;
            case "RunTime (s)":
              this.MeasurementTime = ValueTextHelper.ParseFloat(str);
              continue;
            case "CRbyte":
              // Assigning the range through the property also resets the baseline from its CR
              // byte. OriginalCurrentRange comes later in the written order and overwrites that
              // baseline again.
              this.AppliedCurrentRange = new CurrentRange(ValueTextHelper.ParseSByte(str));
              continue;
            case "OriginalCurrentRange":
              int num1 = ValueTextHelper.ParseInt(str);
              // -1 restores a null baseline. Any other integer is cast directly to CurrentRanges.
              CurrentRanges? nullable = num1 != -1 ? new CurrentRanges?((CurrentRanges) num1) : new CurrentRanges?();
              this.OriginalAppliedCurrentRange = nullable;
              continue;
            case "Current (A)":
              // Written straight to the field so that neither the Istrip setter's baseline logic
              // nor a change notification runs during loading.
              this.istrip = ValueTextHelper.ParseFloat(str);
              continue;
            default:
              continue;
          }
        }
      }
    }

    /// <summary>Parses the byte array into a MS <see cref="T:CalnoRen.Comm.ActiveMeasurement" />.</summary>
    /// <param name="muxChannel">The channel number.</param>
    /// <param name="c">The instance of <see cref="T:CalnoRen.Communication" /> that is being used to perform this measurement.</param>
    /// <param name="measType">Indicates whether this is a new measurement or resumed measurement.</param>
    /// <param name="measBuff">If the measurement was resumed, this parameter should contain the buffer of active measurement that is being resumed.</param>
    /// <returns>A new instance of <see cref="T:CalnoRen.Comm.SCPMeasMS" />.</returns>
    public override ActiveMeasurement ReceiveMeasurementMS(
      ClientConnection c,
      int muxChannel,
      MeasType measType,
      CalnoRen.Comm.Buffer measBuff = null)
    {
      // Unlike ReceiveMeasurement, this variant passes measBuff through, so a resumed measurement
      // can continue from its buffer.
      return (ActiveMeasurement) new SCPMeasMS(c, (Method) this, muxChannel, measType, measBuff);
    }

    public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(
      ClientConnection c,
      int muxChannel,
      MeasType measType,
      CalnoRen.Comm.Buffer measBuff = null,
      TaskBarrier taskBarrier = null)
    {
      SCPMeasMS measurement = new SCPMeasMS(c, (Method) this, muxChannel, measType, measBuff, taskBarrier);
      await measurement.RunMeasurementTaskAsync();
      return (ActiveMeasurement) measurement;
    }

    /// <summary>
    /// Generates a MethodSCRIPT from this method.
    /// </summary>
    public override MethodScript ToMethodScript(
      MethodScriptDeviceCapabilities capabilities,
      bool forEditor,
      ClientConnectionMS connMS = null)
    {
      // Script generation is delegated entirely to MethodScriptSCP, which receives this method and
      // the device capabilities.
      return (MethodScript) new MethodScriptSCP(this, capabilities, forEditor, connMS);
    }

    /// <summary>
    /// Returns the default current bandwidth.
    /// </summary>
    protected override float DefaultBandwidth
    {
      get
      {
        // A fixed 500000 is used as the default current bandwidth for this technique.
        return 500000f;
      }
    }
  }
}
