/*
 * Defines a measurement technique built from an ordered list of stage methods that run in sequence
 * and repeat nCycles times. Stages are created only through AddStage, which gives each one the
 * shared ranging objects and interval time, stores its list position in Index and forwards its
 * property notifications. RemoveStage, MoveStage and the IntervalTime setter keep those shared
 * values and indexes in step. Point counts and duration estimates are summed from the stages, and
 * the text format writes one tagged block per stage that Deserialize reads back through AddStage.
 * Validation runs each stage's own checks against the device's ranges and adds rules that depend
 * on neighbouring stages, while running a measurement and generating a script are handed to the
 * MixedMode measurement classes and MethodScriptMM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using PropertyChanged;

namespace CalnoRen.Techniques
{
	/// <summary>
	/// Composite technique whose settings mostly live in Stages. Each entry is also cast to
	/// IMixedModeStage and IMixedModeStageMethod elsewhere in this class, so a stage must come from
	/// AddStage to satisfy those casts.
	/// </summary>
	public class MixedMode : TimeMethod, ILevelStepOverhead
	{
		public const int TechniqueNumber = 15;

		[DoNotNotify]
		private float appliedCurrentRangeFactor = float.NaN;

		public event StageAddedEventHandler StageAdded;

		public delegate void StageAddedEventHandler(object sender, Method stage);

		/// <summary>
		/// Ordered stage list. Each stage's Index must equal its position, because MoveStage reads
		/// Index to find the stage and Validate uses Index in its messages.
		/// </summary>
		public readonly List<Method> Stages;

		public const string Name = "Mixed Mode";

		public const string ShortName = "MIX";

		public const string MethodID = "mm";

		[DoNotNotify()]
		float xright = 0;
		[DoNotNotify()]
		float beginPotential = 0;
		[DoNotNotify()]
		int ncycles = 1;

		/// <summary>
		/// Both ranging objects are created here and later handed to every stage by AddStage, so
		/// all stages share one current-range setting and one potential-range setting.
		/// </summary>
		public MixedMode() : base(TechniqueNumber)
		{
			this.Ranging = new AutoRanging(null);
			this.RangingPotential = new AutoRangingPotential(null);
			Stages = new List<Method>();
			this.DefaultXAxis = DataArrayType.Time;
			this.DefaultYAxis = DataArrayType.Current;
		}

		protected virtual void OnStageAdded(Method stage)
		{
			StageAdded?.Invoke(this, stage);
		}

		public enum EnumMixedModeStageType
		{
			ConstantE = 0,
			ConstantI = 1,
			SweepE = 2,
			OpenCircuit = 3,
			Impedance = 4
		}

		public override string ToString()
		{
			return Method.NAME_MIXED_MODE;
		}

		public override string ToShortString()
		{
			return Method.ShortName_MIXED_MODE;
		}

		public override string GetMethodID()
		{
			return MethodID;
		}

		public override RangingTypes RangingType
		{
			get { return RangingTypes.Both; }
		}

		public override int OCPmode
		{
			get
			{
				return 0;
			}

			set { }
		}

		/// <summary>
		/// Number of times the whole stage list is repeated. It multiplies point counts and
		/// durations, and when it is above 1, Validate treats the last stage as the one before
		/// stage 1.
		/// </summary>
		public int nCycles
		{
			get { return ncycles; }
			set { this.SetField(ref ncycles, value, () => nCycles); }
		}

		public override float XLeft
		{
			get { return 0; }
		}

		public override float XRight
		{
			get
			{
				return xright;
			}
		}

		public override float YBottom
		{
			get { return -2f; }
		}

		public override float YTop
		{
			get { return 2f; }
		}

		/// <summary>
		/// Stage-type groups used by Validate for rules about the preceding stage: the first lists
		/// stage types checked by the impedance and DC rule, the second the types allowed before a
		/// constant-current stage, and the third the types allowed before the first group.
		/// </summary>
		readonly IReadOnlyList<EnumMixedModeStageType> ImpedanceStageValidationList = new[] { EnumMixedModeStageType.ConstantE, EnumMixedModeStageType.SweepE, EnumMixedModeStageType.Impedance };
		readonly IReadOnlyList<EnumMixedModeStageType> ConstantEDCSweepE = new[] { EnumMixedModeStageType.ConstantE, EnumMixedModeStageType.SweepE };
		readonly IReadOnlyList<EnumMixedModeStageType> OCPConstantI = new[] { EnumMixedModeStageType.OpenCircuit, EnumMixedModeStageType.ConstantI };

		public override Plottables.CurveDirection XDirection
		{
			get { return Plottables.CurveDirection.Ascending; }
		}

		public override Plottables.CurveDirection YDirection
		{
			get { return Plottables.CurveDirection.Ascending; }
		}

		public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities)
		{
			return deviceCapabilities is MethodScriptDeviceCapabilities || deviceCapabilities is DefaultCapabilities;
		}

		/// <summary>
		/// Hardware sync needs an EmStat4-family device and support from every stage. With no
		/// stages, All returns true, so only the device check decides.
		/// </summary>
		public override bool SupportsHWSync(DeviceCapabilities capabilities)
		{
			return capabilities is EmStat4CommonCapabilities && this.Stages.All(a => a.SupportsHWSync(capabilities));
		}

		public override float BeginPotential
		{
			get { return beginPotential; }
			set { beginPotential = value; }
		}


		/// <summary>
		/// The first stage is costed at its full duration, and every later stage run is costed with
		/// AdjustNPoints on. With nCycles = 3 this gives T1 + T2 + 2 × T3, where T3 is one full
		/// pass over the stages with all of them adjusted. An empty list gives 0.
		/// </summary>
		public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
		{
			if (!Stages.Any())
				return 0;
			if (nCycles == 1)
			{
				float T1 = Stages.First().GetMinimumEstimatedMeasurementDuration(capab);
				float T2 = GetAdjustedStageDuration(Stages.Skip(1), capab);
				return T1 + T2;
			}
			else
			{
				float T1 = Stages.First().GetMinimumEstimatedMeasurementDuration(capab);
				float T2 = GetAdjustedStageDuration(Stages.Skip(1), capab);
				float T3 = GetAdjustedStageDuration(Stages, capab);
				return T1 + T2 + (nCycles - 1) * T3;
			}
		}

		/// <summary>
		/// Impedance stages and stages that are not IMixedModeStage are costed as they are. For the
		/// rest, AdjustNPoints is switched on only for the estimate and then set to false, so the
		/// stage is left with the flag off whatever it was before.
		/// </summary>
		public float GetAdjustedStageDuration(IEnumerable<Method> stages, DeviceCapabilities capab)
		{
			return stages.Select(d =>
			{
				if (d is ImpedimetricMethodBase)
					return d.GetMinimumEstimatedMeasurementDuration(capab);

				if (!(d is IMixedModeStage dd))
					return d.GetMinimumEstimatedMeasurementDuration(capab);

				dd.AdjustNPoints = true;
				float T = d.GetMinimumEstimatedMeasurementDuration(capab);
				dd.AdjustNPoints = false;
				return T;
			}).Sum();
		}

		/// <summary>
		/// Simpler estimate that adds a fixed per-stage overhead and no point adjustment. Example:
		/// stages of 10 s and 5 s, overhead 0.1 s and nCycles = 2 give 2 × (15 + 0.2) = 30.4 s.
		/// </summary>
		public float GetMinimumEstimatedDurationWithOverhead(DeviceCapabilities capabilities)
		{
			float totalTime = nCycles * (Stages.Sum(a => a.GetMinimumEstimatedMeasurementDuration(capabilities)) + capabilities.LevelStepOverheadTime * Stages.Count);
			return totalTime;
		}

		/// <summary>
		/// Total points over all cycles, less one point for each boundary between consecutive stage
		/// runs. Example: stages of 100 and 50 points with nCycles = 3 give 150 × 3 = 450 points
		/// over 6 runs, so 450 − 5 = 445. With a single run nothing is subtracted.
		/// </summary>
		public override int nPoints
		{
			get
			{
				int N = 0;
				int steps = nCycles * Stages.Count;

				foreach (INPointsMethod m in Stages)
				{
					N += m.nPoints;
				}

				N = N * nCycles;

				if (steps > 1)
					N -= steps - 1;

				return N;
			}
		}

		/// <summary>
		/// Same arithmetic as nPoints, but each stage's count comes from GetNPoints for the given
		/// device.
		/// </summary>
		public override int GetNPoints(DeviceCapabilities capabilities)
		{
			int N = 0;
			int steps = nCycles * Stages.Count;

			foreach (INPointsMethod m in Stages)
			{
				N += m.GetNPoints(capabilities);
			}

			N = N * nCycles;

			if (steps > 1)
				N -= steps - 1;

			return N;

		}

		public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
		{
			throw new NotImplementedException();
		}

		protected override float GetResponseTime(DeviceCapabilities capabilities)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes the base method fields, then a tag line and nCycles, then one block per stage.
		/// Each block is STAGETYPE as an integer, the stage's own fields and a closing "#END STAGE"
		/// line, which Deserialize uses to find where the stage ends.
		/// </summary>
		public override void Serialize(TextWriter tw)
		{
			base.Serialize(tw);

			ValueTextHelper.WriteTagged(tw, "#STAGE MIXED MODE");

			ValueTextHelper.WriteNamedInt(tw, "nCycles", nCycles);

			foreach (Method child in Stages)
			{
				var stage = child as IMixedModeStage;
				ValueTextHelper.WriteNamedInt(tw, "STAGETYPE", (int)stage.StageType);
				((IMixedModeStageMethod)child).SerializeTechniqueSpecific(tw);

				tw.WriteLine("#END STAGE");
			}
		}

		/// <summary>
		/// Reads the whole text line by line and acts only on nCycles and STAGETYPE keys. The full
		/// contents are then passed to base.Deserialize as well. Stages are appended to the
		/// existing Stages list in the order they appear.
		/// </summary>
		public override void Deserialize(string contents)
		{
			string tline;
			string currentStageContents;
			string key = string.Empty, value = string.Empty;


			using (StringReader reader = new StringReader(contents))
			{
				while (reader.Peek() > -1)
				{
					tline = reader.ReadLine();
					ValueTextHelper.SplitKeyValue(tline, ref key, ref value);

					switch (key)
					{
						case "nCycles":
							nCycles = ValueTextHelper.ParseInt(value);
							break;
						case "STAGETYPE":

							var stageType = (EnumMixedModeStageType)ValueTextHelper.ParseInt(value);
							currentStageContents = string.Empty;

							// Collects the stage's lines, including the closing "#END STAGE" line,
							// into one string. Collection also stops at an empty line or at the
							// end of the text, when ReadLine returns null.
							do
							{
								tline = reader.ReadLine();
								currentStageContents += tline + Environment.NewLine;
							} while (!string.IsNullOrEmpty(tline) && !tline.StartsWith("#END STAGE"));

							// The stage is created through AddStage before its own fields are
							// read, so it is already linked to the shared ranging and interval
							// time when DeSerializeTechniqueSpecific runs.
							var stage = AddStage(stageType);
							var mmStage = stage as IMixedModeStageMethod;
							mmStage.DeSerializeTechniqueSpecific(currentStageContents);
							break;
					}
				}
			}
			base.Deserialize(contents);
		}

		/// <summary>
		/// Creates a stage of the requested type, appends it, copies the shared ranging objects and
		/// IntervalTime into it, forwards its PropertyChanged through this method and sets Index to
		/// its new position. An Impedance stage is created with a fixed frequency and a time scan.
		/// Any value outside the enum throws ArgumentOutOfRangeException before anything is added.
		/// </summary>
		public Method AddStage(EnumMixedModeStageType stage)
		{
			Method s;

			switch (stage)
			{
				case EnumMixedModeStageType.ConstantE:
					s = new MixedModeStageConstantE();
					break;
				case EnumMixedModeStageType.ConstantI:
					s = new MixedModeStageConstantI();
					break;
				case EnumMixedModeStageType.SweepE:
					s = new MixedModeStageSweepE();
					break;
				case EnumMixedModeStageType.OpenCircuit:
					s = new MixedModeStageOcp();
					break;
				case EnumMixedModeStageType.Impedance:
					s = new MixedModeStageEIS()
					{
						FreqType = Techniques.Impedance.enumFrequencyType.Fixed,
						ScanType = Techniques.Impedance.enumScanType.TimeScan
					};
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(stage));
			}

			IMixedModeStage stg = s as IMixedModeStage;

			this.Stages.Add(s);


			stg.SetRanging(Ranging);
			stg.SetRangingPotential(RangingPotential);
			stg.IntervalTime = IntervalTime;


			s.PropertyChanged += StageProperty_Changed;

			((IMixedModeStage)s).Index = Stages.Count - 1;

			// An empty property name in PropertyChangedEventArgs signals that all properties may
			// have changed, because the stage list affects nPoints, durations and validation.
			OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
			OnStageAdded(s);
			return s;
		}

		private void StageProperty_Changed(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e.PropertyName);
		}

		/// <summary>
		/// Setting the interval time pushes the same value into every stage, so all stages keep
		/// sampling at one rate.
		/// </summary>
		public override float IntervalTime
		{
			get { return base.IntervalTime; }
			set
			{
				base.IntervalTime = value;
				foreach (var s in Stages)
				{
					((IMixedModeStage)s).IntervalTime = value;
				}
			}
		}

		/// <summary>
		/// The rise time is one eighth of the interval. Example: a 0.1 s interval gives a 0.0125 s
		/// rise time before it is converted to a bandwidth.
		/// </summary>
		protected override float DefaultBandwidth
		{
			get { return ConvertRiseTimeToBandwidth(IntervalTime / 8f); }
		}


		/// <summary>
		/// The stage is disposed before it leaves the list, and the indexes of the stages after it
		/// are then renumbered.
		/// </summary>
		public void RemoveStage(int iStage)
		{
			this.Stages[iStage].Dispose();
			this.Stages.RemoveAt(iStage);
			recalcStageIndex();


			OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
		}

		/// <summary>
		/// Swaps the stage with its neighbour, using the stage's stored Index as its position.
		/// Returns false with no change at either end, for example when moving index 0 up gives −1.
		/// </summary>
		public bool MoveStage(Method stage, bool moveUp)
		{
			var cur = ((IMixedModeStage)stage).Index;
			var nxt = cur + (moveUp ? -1 : 1);

			if (nxt > -1 && nxt < Stages.Count)
			{
				Stages.RemoveAt(cur);
				Stages.Insert(nxt, stage);

				recalcStageIndex();

				OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
				return true;
			}
			return false;
		}

		void recalcStageIndex()
		{
			for (int s = 0; s < Stages.Count; s++)
			{
				((IMixedModeStage)Stages[s]).Index = s;
			}
		}

		public override ActiveMeasurement ReceiveMeasurement(ClientConnection conn, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
		{
			ActiveMeasurement m = new MixedModeMeasurement(conn, this, muxChannel, measType);
			return m;
		}

		public override async Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection conn, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
		{
			ActiveMeasurement m = new MixedModeMeasurement(conn, this, muxChannel, measType, taskBarrier);
			await m.RunMeasurementTaskAsync();
			return m;
		}

		public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
		{
			ActiveMeasurement m = new MixedModeMeasurementMS(c, this, muxChannel, measType, measBuff);
			return m;
		}

		public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
		{
			ActiveMeasurement m = new MixedModeMeasurementMS(c, this, muxChannel, measType, measBuff, taskBarrier);
			await m.RunMeasurementTaskAsync();
			return m;
		}

		/// <summary>
		/// Builds the full error list: method-wide checks first, then each stage's own errors plus
		/// rules about its neighbour, each prefixed "Stage n:", then device-specific checks on the
		/// whole train. Errors created with true are marked fatal and errors created with false are
		/// not.
		/// </summary>
		protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
		{
			var errors = new List<MethodError>();

			if (!Stages.Any())
				errors.Add(new MethodError("[Method_Validation_Error_Mixed_Fewer_Than_2_Stages]", enumTechniqueParameter.None, true));

			if (UseHWSync && !SupportsHWSync(capab))
				errors.Add((capab is EmStat4CommonCapabilities) ? new MethodError("[Method_Validation_Error_Mixed_Not_Support_HW_Sync]", enumTechniqueParameter.None, true) : new MethodError("Device does not support HW Sync for " + this, enumTechniqueParameter.None, true));

			// Auto-ranging is in use when the minimum and maximum ranges differ. The sampling rate
			// is 1 / IntervalTime, so an interval of 0.001 s means 1000 samples per second,
			// compared against the device's auto-ranging limit.
			if ((this.Ranging.MaximumCurrentRange != this.Ranging.MinimumCurrentRange) && (1 / this.IntervalTime) > capab.MaxSamlingRateAutoRanging)
				errors.Add(new MethodError("[Method_Validation_Error_Mixed_AutoRanging_Sampling_Frequency]", enumTechniqueParameter.IntervalTime, false));

			if ((this.RangingPotential.MaximumPotentialRange != this.RangingPotential.MinimumPotentialRange) && (1 / this.IntervalTime) > capab.MaxSamlingRateAutoRanging)
				errors.Add(new MethodError("Auto-potential ranging is not recommended when interval time is below the auto-ranging sampling limit at one or more stages.", enumTechniqueParameter.IntervalTime, false));

			var ls_index = 0;
			foreach (var stage in Stages)
			{
				// StageValidate changes the stage's ranges for a while and then restores them.
				// Detaching the handler first keeps any notifications from those changes from
				// being passed on from this method. The handler is attached again after the
				// stage's errors are collected.
				stage.PropertyChanged -= StageProperty_Changed;
				var theStage = stage as IMixedModeStage;
				var err = StageValidate(capab, stage, isVersusOCP);

				if (stage is MixedModeStageConstantI && !(capab is MethodScriptDeviceCapabilities))
				{
					if (((MixedModeStageConstantI)stage).AppliedCurrentRange < this.Ranging.MinimumCurrentRange || ((MixedModeStageConstantI)stage).AppliedCurrentRange > this.Ranging.MaximumCurrentRange)
					{
						err.Add(new MethodError("[Method_Validation_Error_Mixed_Applied_Current_Range]", enumTechniqueParameter.None, true));
					}
				}
				else if (stage is MixedModeStageSweepE swe)
				{
					// A sweep other than the first stage with fewer than 3 real points is an
					// error, unless an "E potential" error already covers it.
					var zero_sampling_pts = ls_index > 0 && (swe.GetRealNPoints(capab) < 3) && !err.Any(a => a.Message.StartsWith("E potential", StringComparison.InvariantCultureIgnoreCase));
					if (zero_sampling_pts)
						err.Add(new MethodError("[METHOD_MIXED_SWPOTENTIAL_TOO_SMALL_VALIDATION]", enumTechniqueParameter.StepPotential, true));

					var sweepErr = err.Where(e => e.Message.StartsWith("E potential", StringComparison.InvariantCultureIgnoreCase) || e.Message.StartsWith("EI", StringComparison.InvariantCultureIgnoreCase))
						.FirstOrDefault();

					// When exactly one versus-previous flag is set, an existing sweep potential
					// error is downgraded to non-fatal.
					var onlyPerc = swe.VsEiPropertiesList.Where(a => a.Value)
						.Count() == 1 && sweepErr != null;
					if (onlyPerc)
						sweepErr.IsFatal = false;
				}

				if (capab is EmStatPicoCapabilities && ls_index > 0 && theStage.VsEiPropertiesList.Any(a => a.Value))
					err.Add(new MethodError("[Method_Validation_Error_Mixed_Pico_Vs_Previous_Stage]", enumTechniqueParameter.None, true));


				// A constant-current stage set relative to the previous stage must follow a
				// constant-E or sweep-E stage. For stage 1 this applies only when cycles repeat,
				// and then the last stage counts as its predecessor.
				if (theStage.VsEiPropertiesList.Any(a => a.Value)
					&& theStage.StageType == EnumMixedModeStageType.ConstantI
					&& ((ls_index > 0 && !ConstantEDCSweepE.Contains(((IMixedModeStage)Stages[ls_index - 1]).StageType))
					   || (ls_index == 0 && nCycles > 1 && !ConstantEDCSweepE.Contains(((IMixedModeStage)Stages.Last()).StageType))))
					err.Add(new MethodError("[METHOD_MIXED_CONSTANTI_VS_PREVU_IV_FIRST_STAGE_VALIDATION]", enumTechniqueParameter.None, true));

				// The same wrap-around rule applies to constant-E, sweep-E and impedance stages
				// set relative to the previous stage, but the preceding stage must be open circuit
				// or constant current.
				if (theStage.VsEiPropertiesList.Any(a => a.Value)
					&& ImpedanceStageValidationList.Contains(theStage.StageType)
					&& ((ls_index > 0 && !OCPConstantI.Contains(((IMixedModeStage)Stages[ls_index - 1]).StageType))
						|| (ls_index == 0 && nCycles > 1 && !OCPConstantI.Contains(((IMixedModeStage)Stages.Last()).StageType))))
					err.Add(new MethodError("[METHOD_MIXED_DCIMPEDANCE_VS_OCPCI_FIRST_STAGE_VALIDATION]", enumTechniqueParameter.None, true));

				if (ls_index > 0 && theStage.VsEiPropertiesList.Any(a => a.Value) && theStage.StageType == EnumMixedModeStageType.ConstantI
					&& capab is CalnoRen4Capabilities
					&& ((IMixedModeStage)Stages[ls_index - 1]).StageType == EnumMixedModeStageType.Impedance)
					err.Add(new MethodError("[METHOD_MIXED_CONSTI_VS_PREVU_EN_IV_FIRST_STAGE_AT_IMPACCURACY]", enumTechniqueParameter.None, true));

				// An impedance stage needs 14 in the device's SupportedMethods and a
				// MaxEISFrequency of at least 1.
				if (stage is MixedModeStageEIS && (!capab.SupportedMethods.Contains(14) || capab.MaxEISFrequency < 1))
					err.Add(new MethodError("Impedance", enumTechniqueParameter.None, true));

				// Constant-E and constant-I stages shorter than the device's minimum level
				// duration produce a warning, not a fatal error.
				if (stage is MixedModeStageConstantI ci && ci.RunTime < capab.MinLevelStepDuration
					|| stage is MixedModeStageConstantE ce && ce.RunTime < capab.MinLevelStepDuration)
					err.Add(new MethodError($"The minimum stage duration for this instrument type is {capab.MinLevelStepDuration} s", enumTechniqueParameter.None, false));

				foreach (var error in err)
				{
					error.Message = $"Stage {theStage.Index + 1}: {error.Message}";
				}

				errors.AddRange(err);
				stage.PropertyChanged += StageProperty_Changed;
				ls_index++;
			}

			// On Pico devices, every stage is compared with stage 1's resolved signal-train mode,
			// and the 1-based numbers of any stages that differ are listed in one warning.
			if (capab is EmStatPicoCapabilities pico && Stages.Count > 0)
			{
				MethodScript.PGStatModes sm = MethodScript.PGStatModes.LowSpeed;
				Stages[0].ResolvePGStatMode(pico, ref sm, isVersusOCP);

				var usesWrongPGStatMode = Stages.Select((a, i) => (a, i))
					.Where(a =>
					{
						var pgStatMode = MethodScript.PGStatModes.LowSpeed;
						a.Item1.ResolvePGStatMode(pico, ref pgStatMode, isVersusOCP);
						return sm != pgStatMode;
					})
					.Select(a => $"Stage {a.Item2 + 1}")
					.ToArray();

				if (usesWrongPGStatMode.Length > 0)
					errors.Add(new MethodError("Invalid signal train configuration detected in method. This is usually caused by an invalid combination of current ranges/filters/noise filters. The following stages use a different signal train compared to the first stage: " + string.Join(", ", usesWrongPGStatMode) +
						" A double measurement is required to calculate the result at error.", enumTechniqueParameter.None, false));
			}

			// With more than one channel multiplexed in sequence and at least one impedance stage,
			// the message is fatal if any stage uses limits or is a linear sweep relative to the
			// previous E or I. Otherwise it is only a warning.
			if ((this.MuxMethod == MuxMethod.Sequentially) && (MaxMuxChannelSelected > 1 && Stages.Any(a => a is ImpedimetricMethodBase)))
			{
				if (Stages.Any(a => a is IMixedModeStage sw && (a is LinearSweep && sw.VsPrevEI || a.UseLimitMaxValue || a.UseLimitMinValue)))
					errors.Add(new MethodError($"Mux & Mixed Mode & Limits: doubling of the sampling time, integration of equal amount of sampled points and HW bandwidth reduction by 10 when stage is DCEIS or unsupported limits exist ", enumTechniqueParameter.None, true));
				else
					errors.Add(new MethodError($"Mux & Mixed Mode & Limits: doubling of the sampling time, integration of equal amount of sampled points and HW bandwidth reduction by 10", enumTechniqueParameter.None, false));
			}
			return errors;
		}

		/// <summary>
		/// Validates one stage under the device's current ranges, potential ranges and, on Pico,
		/// the stage's own signal-train mode. The finally block puts back the previous ranges, the
		/// signal-train configuration and the applied current range, so the stage and the device
		/// object leave unchanged even when a check throws.
		/// </summary>
		private List<MethodError> StageValidate(DeviceCapabilities capabilities, Method stage, bool isVersusOCP)
		{
			var ret = new List<MethodError>();
			var mpg = capabilities.ActiveSignalTrainConfiguration;
			var previousCrs = stage.Ranging.SupportedCurrentRanges;
			var previousPRs = stage.RangingPotential.SupportedPotentialRanges;
			var tmp = stage as IPotentiometric;
			var originalACR = tmp == null ? null : tmp.AppliedCurrentRange;

			try
			{
				stage.DeterminePGStatMode(capabilities, isVersusOCP);
				capabilities.ActiveSignalTrainConfiguration = capabilities is EmStatPicoCapabilities ? stage.PGStatMode : capabilities.ActiveSignalTrainConfiguration;
				stage.Ranging.SupportedCurrentRanges = capabilities.SupportedRanges;
				stage.RangingPotential.SupportedPotentialRanges = capabilities.SupportedPotentialRanges;

				var tmp10 = stage as IPotentiometric;
				if (tmp10 != null)
				{
					tmp10.SetCompatibleAppliedRangeSilent(capabilities);
					// The warning is raised only when making the applied range compatible moved it
					// away from the stage's originally chosen range.
					if (tmp10.OriginalAppliedCurrentRange.HasValue && tmp10.AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(tmp10.OriginalAppliedCurrentRange.Value))
					{
						var extraCurr = (stage is OpenCircuitPotentiometry) && ((capabilities.GetExtraValueMasks()[GetMethodID()] & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
							&& ((this.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE);

						if (extraCurr)
							ret.Add(new MethodError($"Instrument requires current range switch to {CurrentRange.GetCRString(tmp10.OriginalAppliedCurrentRange.Value)} to measure open circuit. Please manually select current range {tmp10.AppliedCurrentRange.Description} in this stage to align receive and determine LastADCOverload in previous stages.",
								enumTechniqueParameter.None, false));
						else
							ret.Add(new MethodError($"Instrument requires current range switch to {CurrentRange.GetCRString(tmp10.OriginalAppliedCurrentRange.Value)} to measure open circuit. Please manually select current range {tmp10.AppliedCurrentRange.Description} in this stage to align receive and determine LastADCOverload in previous stages.",
								enumTechniqueParameter.None, false));
					}

				}

				ret.AddRange(stage.Validate(capabilities));
			}
			finally
			{
				capabilities.ActiveSignalTrainConfiguration = capabilities is EmStatPicoCapabilities ? mpg : capabilities.ActiveSignalTrainConfiguration;
				stage.Ranging.SupportedCurrentRanges = previousCrs;
				stage.RangingPotential.SupportedPotentialRanges = previousPRs;
				var tmp11 = stage as IPotentiometric;
				if (tmp11 != null)
				{
					tmp11.SetAppliedCurrentRangeSilent(originalACR);
				}
			}
			return ret;
		}

		protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
		{
			return new List<(string variableName, bool autorange, int min, int max)>();
		}

		internal int GetProcessingWindowIndex(MethodScriptDeviceCapabilities devcaps)
		{
			// Returns 1 when the sample processing window is shorter than the first value of the
			// device minimum for extra WE current, otherwise 2.
			return GetSampleProcessingWindow() < devcaps.MinSampleProcessingWindow((int)ExtraValueMask.CurrentExtraWE).Item1 ? 1 : 2;
		}

		/// <summary>
		/// Replaces the output dictionary with the float values of the named properties on obj.
		/// Only the keys of names are used, and names with no matching runtime property are
		/// skipped.
		/// </summary>
		internal static void GetPropertyValues(object obj, Dictionary<string, bool> names, ref Dictionary<string, float> overriddenProperties)
		{
			overriddenProperties = new Dictionary<string, float>();
			foreach (var name in names.Keys)
			{
				PropertyInfo pi = obj.GetType().GetRuntimeProperty(name);
				if (pi == null)
					continue;
				overriddenProperties.Add(name, (float)pi.GetValue(obj));
			}
		}

		public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
		{
			MethodScript ms = new MethodScriptMM(this, capabilities, forEditor, connMS);
			return ms;
		}


		public float AppliedCurrentRangeFactor
		{
			get { return appliedCurrentRangeFactor; }
			set { appliedCurrentRangeFactor = value; }
		}


		/// <summary>
		/// Sets the applied current range of each potentiometric stage to a range that is compatible with the device.
		/// </summary>
		public void SetCompatibleAppliedRange(DeviceCapabilities capabilities)
		{
			if (Stages == null)
			{
				return;
			}

			// Stages that do not implement IPotentiometric keep their applied range.
			Stages.ForEach(a =>
			{
				if (a is IPotentiometric ip)
					ip.SetCompatibleAppliedRange(capabilities);
			});
		}
	}
}
