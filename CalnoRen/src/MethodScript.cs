using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Comm;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;
using static CalnoRen.Method;

namespace CalnoRen
{
    /// <summary>
    /// MethodSCRIPT base class.
    /// </summary>
    public abstract class MethodScript : EncodedMethod
    {
        /// <summary>
        /// Specifies the PGStat Mode to be used to measure the PGStat.
        /// From the GPIB command manual + DACOff.
        /// </summary>
        public enum PGStatModes
        {
            /// <summary>
            /// Disables the DAC.
            /// </summary>
            DACOff = 0,
            /// <summary>
            /// Open circuit potential.
            /// </summary>
            OCP = 2,
            /// <summary>
            /// Sets the PGStat in the low speed mode.
            /// </summary>
            [Description("Low Speed")]
            LowSpeed = 4,
            /// <summary>
            /// Sets the PGStat in the high speed mode.
            /// </summary>
            [Description("High Speed")]
            HighSpeed = 8,
            /// <summary>
            /// Sets the PG in the combined mode.
            /// </summary>
            [Description("Max Range")]
            Combined = 16,
            /// <summary>
            /// Polymer working electrode mode.
            /// </summary>
            PolyWE = 32,
            /// <summary>
            /// Enter galvano-static mode, with 0 mA.
            /// </summary>
            GalvanoStatic = 64,
            /// <summary>
            /// High speed mode of a mixed mode measurement.
            /// </summary>
            MixedModeHighSpeed = 128,
            /// <summary>
            /// Input boost (potentiometric measurements).
            /// </summary>
            InputBoost = 256,
            /// <summary>
            /// Bipotentiostat mode (second working electrode on channel B).
            /// </summary>
            Bipotentiostat = 512,
            /// <summary>
            /// Power amperometry with six electrodes.
            /// </summary>
            [Description("Power Amperometry Six Electrodes")]
            PowerAmperometry_SixElectrodes = 1024,
            /// <summary>
            /// No mode; never a capability.
            /// </summary>
            Undefined = -1
        }

        /// <summary>
        /// Defines the different stages in the measurement loop.
        /// </summary>
        protected enum MeasurementLoopStages { Pretreatment, VersusOCP, Equilibration, Measurement, Init }


        /// <summary>
        /// Gets the method to be used for measurements.
        /// </summary>
        public Method Method { get; private set; }
        /// <summary>
        /// Gets the client connection object to be used in communication with the instrument.
        /// </summary>
        public CalnoRen.Comm.ClientConnectionMS ConnMS { get; private set; }
        /// <summary>
        /// Gets the device capabilities that specify which aspects and commands are supported by the instrument.
        /// </summary>
        public readonly CalnoRen.Devices.MethodScriptDeviceCapabilities Capabilities;
        /// <summary>
        /// Gets the MethodSCRIPT script parameters.
        /// </summary>
        public readonly MethodScriptParameters Parameters;
        /// <summary>
        /// Gets or sets the file name to save the measurement to on the device.
        /// </summary>
        public string SaveToDeviceFileName { get; protected set; }
        /// <summary>
        /// Gets whether or not to save the file to the device.
        /// </summary>
        public virtual bool SaveToDeviceEnabled => this.Capabilities.SupportsStorage && this.Method.SaveOnDevice && this.Method.SupportsDeviceStorage(this.Capabilities);
        /// <summary>
        /// Gets whether or not to send data to the host during the pretreatment.
        /// </summary>
        public bool SendDataDuringPretreatment = true;
        /// <summary>
        /// Gets or sets whether to add the time data variable to the output.
        /// </summary>
        public bool AddTimeData { get; set; }
        private bool _saveToNVM;
        /// <summary>
        /// Gets or sets whether to save the script to non-volatile memory.
        /// Only applies when the instrument supports non-volatile memory.
        /// </summary>
        public bool SaveToNVM
        {
            // This is false whenever the device lacks non-volatile memory, even if set to true.
            get => _saveToNVM && this.Capabilities is INonVolatileMemoryMETHODScriptCapabilities;
            set => _saveToNVM = value;
        }
        private bool _hibernate;
        /// <summary>
        /// Gets or sets whether to put the instrument into hibernation.
        /// Only applies when the instrument supports hibernation.
        /// </summary>
        public bool Hibernate
        {
            // This is false whenever the device cannot hibernate, even if set to true.
            get => _hibernate && this.Capabilities is IHibernationCapabilities;
            set => _hibernate = value;
        }
        /// <summary>
        /// Gets or sets whether to wake the instrument from hibernation.
        /// </summary>
        public CalnoRen.Devices.WakeOnTriggers HibernateWakeOnTriggers { get; set; } = WakeOnTriggers.Communication;
        /// <summary>
        /// Gets or sets the time to put into hibernation.
        /// </summary>
        public float HibernateForSeconds { get; set; }
        /// <summary>
        /// Gets or sets whether the script is being generated for the Method Editor.
        /// Some features are not compatible with the Method Editor (e.g. save to device).
        /// </summary>
        public bool ForEditor { get; private set; }
        /// <summary>
        /// Gets or sets the factor by which to scale the limit values (multiplier, not divider).
        /// </summary>
        protected float _limitFactor = 1f;
        /// <summary>
        /// Bandwidth used when idle.
        /// </summary>
        protected float IdleBandwidth => ConvertRiseTimeToBandwidth((float)(ClientConnectionMS.IdlePacketIntervalTimeMilliseconds/1000f/8));
        /// <summary>
        /// Bandwidth used during pre-measurement steps.
        /// </summary>
        protected float PremeasurementBandwidth => ConvertRiseTimeToBandwidth(0.025f);
        /// <summary>
        /// Gets whether the method's bandwidth is more than a factor 10 smaller than the pre-measurement bandwidth.
        /// </summary>
        protected bool IsPremeasurementBandwidthFactor10Larger => this.Method != null && !this.Method.OverrideBandwidth && this.Method.Bandwidth < this.PremeasurementBandwidth / 10f;


        #region properties derived from method
        /// <summary>
        /// Gets the selected potentiostat channel to use for measurement routines.
        /// </summary>
        protected virtual PotentionstatChannels PGStatChannel => this.Method == null
            ? PotentionstatChannels.Ch0
            : (PotentionstatChannels)this.Method.SelectedPotentiostatChannel;
        /// <summary>
        /// Gets whether the script is in a versus-OCP measurement.
        /// </summary>
        protected bool IsVersusOCP => this.Method.IsVersusOCP && this.Method.OCPMaxOCPTime > 0;
        /// <summary>
        /// Gets whether to include versus-OCP checks.
        /// </summary>
        protected bool IncludeVersusOCP => this.IsVersusOCP && this.ForEditor;
        /// <summary>
        /// Gets whether the measurement uses bipotentiostat mode.
        /// </summary>
        protected bool UsesBiPot => (this.Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && this.Capabilities.EnableBipot;
        /// <summary>
        /// Gets whether to record the iR voltage drop compensation.
        /// </summary>
        protected bool UsesiRComp => this.Method.SupportsIRDropComp && this.Method.UseIRDropComp && this.Capabilities.SupportsIRDropComp;
        /// <summary>
        /// Indicates whether ZTF, ZCam, etc. results should be shown.
        /// These are calulated on the instrument and send ZAhead, ZBehind, and DeltaZ as extra values.
        /// </summary>
        protected bool ShowISTDD => this.Method is ImpedimetricMethodBase t && t.ShowTDDMS && Capabilities.SupportsEISTDD;
        /// <summary>
        /// Indicates whether we are recoding DualEIS.
        /// </summary>
        protected bool RecordDualEIS => (this.Method.ExtraValueMsk & ExtraValueMask.DualEIS) == ExtraValueMask.DualEIS
                                        && this.Method is ImpedimetricMethod
                                        && this.Capabilities is IDualEISCapabilities;
        /// <summary>
        /// Gets whether the method has a pretreatment.
        /// </summary>
        protected bool HasPretreatment => this.Method.DepositionTime > 0 || this.Method.ConditioningTime > 0;
        /// <summary>
        /// Gets whether to perform pretreatment when <see cref="IsVersusOCP"/>.
        /// </summary>
        protected bool IncludePretreatment => this.ForEditor ? this.HasPretreatment : this.HasPretreatment && !IsVersusOCP;
        /// <summary>
        /// Gets whether to perform Equilibration.
        /// </summary>
        protected bool HasEquilibration => this.Method.EquilibrationTime > 0 || (this.Method is ImpedimetricGstatMethod impGstat && impGstat.GEquilibrationTime > 0);
        /// <summary>
        /// Indicate whether there are pre-measrement steps.
        /// </summary>
        protected bool HasPremeasurement => this.IncludePretreatment || this.HasEquilibration || this.ForEditor && this.IsVersusOCP;
        /// <summary>
        /// Check for digital trigger in. Used for triggering an external device to execute and show a curve
        /// point, or to couple multiple potentiostats (hook up to sync port of all potentiostats).
        /// </summary>
        protected bool UseHWSync => this.Method.UseHWSync;
        /// <summary>
        /// Gets whether the potentiostat supports advanced triggering.
        /// </summary>
        protected bool SupportsAdvancedTriggering => this.Capabilities.SupportsAdvancedTriggering;
        /// <summary>
        /// Gets whether any use-trigger option is true. Used by defaults routines.
        /// </summary>
        protected bool IsAvancedTriggeringEnabled
            => this.SupportsAdvancedTriggering ? this.Method.UseTriggerOnEquil || this.Method.UseTriggerOnStart || this.Method.UseTriggerOnFinish : false;
        /// <summary>
        /// Indicates wether the selected method supports equilibration.
        /// </summary>
        protected virtual bool SupportsEquilibration => true;


        /// <summary>
        /// Gets the signal train configuration that should be used.
        /// The configuration is based on both the capabilities and the method's settings.
        /// Falls back to high speed when there is no method or the method's mode is not supported.
        /// </summary>
        protected virtual PGStatModes PGStatMode
        {
            // Without a method, or when the device does not support the method's mode, HighSpeed
            // is used.
            get
            {
                if (this.Method is null)
                    return PGStatModes.HighSpeed;
                // Enum.HasFlag is a bitwise check, so a combined mode value is accepted only when
                // all of its bits are supported. DACOff (0) always passes.
                return Capabilities.SupportedSignalTrainCapabilities.HasFlag(Method.PGStatMode) ? Method.PGStatMode : PGStatModes.HighSpeed;
            }
        }
        #endregion


        #region properties set by the caller
        /// <summary>
        /// The script lines being built.
        /// </summary>
        protected List<ScriptLine> Builder = new List<ScriptLine>();
        /// <summary>
        /// Default Time interval of 0.2 s (used for MethodSCRIPT method editor).
        /// </summary>
        public const float DefaultIntervalTime = 0.2f;
        /// <summary>
        /// Gets or sets the indentation level of the commands being built.
        /// </summary>
        protected int _indentation = 0;
        /// <summary>
        /// The multiplexer channels enabled for sequential measurements in the Method Editor.
        /// </summary>
        private List<int> _muxChannels;
        #endregion


        #region constructor
        internal MethodScript(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool includeVersusOCP, CalnoRen.Comm.ClientConnectionMS connMS) : this(capabilities, includeVersusOCP)
        {
            if (method is null)
                throw new ArgumentNullException(nameof(method));

            this.Method = method;
            if (this.Method?.MuxSett != null)
            {
                // This changes the caller's method object: the switch box is turned off on the
                // passed-in settings.
                this.Method.MuxSett.SwitchBoxOn = false; //switch box is only supported through MethodScript Editor.
            }

            this.ConnMS = connMS;
            // BuildScript runs the virtual SetMethod chain from inside this base constructor, so
            // overrides run before any derived constructor body. State they read must come from
            // field initializers. ConnMS is assigned above because SetSwitchBox reads it while
            // building.
            this.BuildScript();
        }

        /// <summary>
        /// Constructs a <see cref="MethodScript"/> object from custom script lines.
        /// No method is included! This constructor cannot be used to build newly inherited <see cref="MethodScript"/> classes.
        /// </summary>
        /// <param name="script">Custom script to add to this MethodScript object</param>
        /// <param name="capabilities"></param>
        public MethodScript(IEnumerable<ScriptLine> script, MethodScriptDeviceCapabilities capabilities) :this(capabilities)
        {
            // Method stays null with this constructor, so only members that do not read Method,
            // such as ToString, can be used.
            foreach (var sl in script)
            {
                Builder.Add(sl);
            }
        }

        internal MethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor) : this(capabilities)
        {
            // ForEditor is fixed at construction and gates all editor-only steps.
            this.ForEditor = forEditor;
        }

        /// <summary>
        /// Internal constructor. No method is included!
        /// </summary>
        internal MethodScript(MethodScriptDeviceCapabilities capabilities)
        {
            if (capabilities is null)
            {
                throw new Exception($"{nameof(capabilities)} cannot be null, as MethodScript builder requires this information to build a script.");
            }
            this.Capabilities = capabilities;

            // Parameters depends on the capabilities, so capabilities must be checked first.
            this.Parameters = new MethodScriptParameters(capabilities);
        }
        #endregion


        #region static scripts
        /// <summary>
        /// Creates a script that performs the (optional) pretreatment of a versus-OCP method and measures the open circuit potential.
        /// </summary>
        public static MethodScript VersusOCPScript(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, CalnoRen.Comm.ClientConnectionMS connMS)
        {
            if (method is null)
                throw new ArgumentNullException(nameof(method));
            if (!method.IsVersusOCP)
                throw new ArgumentException("The method is not measured versus OCP.");

            // ForEditor is not set here, so editor-only steps (switch box, mux loop, hibernation)
            // are never written into this script.
            MethodScript script = new CustomMethodScript(capabilities);
            script.Method = method;
            script.ConnMS = connMS;
            script.BeginScript();

            // Current and potential are declared only when there is a pretreatment, because only
            // ApplyPotential writes into them.
            var variables = script.HasPretreatment
                ? new[] { script.Parameters.CurrentVariable, script.Parameters.PotentialVariable, script.Parameters.OCPPotentialVariable }
                : new[] { script.Parameters.OCPPotentialVariable };
            script.DeclareVariables(variables);

            //turn off the second channel when the bipot is used
            if ((method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && capabilities is EmStatPicoCapabilities)
            {
                script.SelectChannel(PotentionstatChannels.Ch1);
                script.SetPGStatMode(PGStatModes.DACOff);
            }
            script.SelectChannel(script.PGStatChannel);

            Ranging ranging;
            // EmStatPico always runs this script in Combined mode. The connection and the shared
            // capabilities object are updated too, so host-side parsing matches the mode.
            if (capabilities is EmStatPicoCapabilities)
            {
                script.SetPGStatMode(PGStatModes.Combined);
                if (connMS != null)
                {
                    capabilities.ActiveSignalTrainConfiguration = PGStatModes.Combined;
                    connMS.PGStatMode = PGStatModes.Combined;
                }
                // A new ranging object is built so the method's own Ranging stays unchanged when
                // the supported ranges are replaced with the device's.
                ranging = new AutoRanging(method.Ranging.SupportedCurrentRanges)
                {
                    MinimumCurrentRange = method.Ranging.MinimumCurrentRange,
                    MaximumCurrentRange = method.Ranging.MaximumCurrentRange,
                    StartCurrentRange = method.Ranging.StartCurrentRange
                };
                ranging.SupportedCurrentRanges = capabilities.SupportedRanges;
            }
            else
            {
                ranging = method.Ranging;
                // In this branch the capabilities are not EmStatPico, so HighSpeed is written.
                script.SetPGStatMode(script.Capabilities is EmStatPicoCapabilities ? PGStatModes.Combined : PGStatModes.HighSpeed);
            }

            script.SetBandwidth(script.PremeasurementBandwidth);

            if (script.Capabilities is EmStatPicoCapabilities)
            {
                float potMin = 0f;
                float potMax = 0f;
                // The allowed potential range spans the pretreatment potentials. Example:
                // conditioning 0.8 V and deposition -0.5 V give -0.5..0.8 V. Without pretreatment
                // it is 0..0 V.
                if (method.ConditioningTime > 0 && method.DepositionTime > 0)
                {
                    potMin = Math.Min(method.ConditioningPotential, method.DepositionPotential);
                    potMax = Math.Max(method.ConditioningPotential, method.DepositionPotential);
                }
                else if (method.ConditioningTime > 0)
                {
                    potMin = potMax = method.ConditioningPotential;
                }
                else if (method.DepositionTime > 0)
                {
                    potMin = potMax = method.DepositionPotential;
                }
                script.Builder.Add(new ScriptLine(MSCommands.SetRangeMinMax, new[] { GetPckChar(PckIDs.POTENTIAL_WE_RE), ConvertValue(potMin), ConvertValue(potMax) }, script._indentation));
            }

            if (script.HasPretreatment)
            {
                if (method.UseStirrer)
                    script.SetStirrer(true);

                script.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(ranging, capabilities, script._indentation, PckIDs.CURRENT));

                // Conditioning comes first, so the cell switches on at its potential. NaN cannot
                // be reached here because HasPretreatment requires a positive time.
                float potential = method.ConditioningTime > 0 ? method.ConditioningPotential : method.DepositionTime > 0 ? method.DepositionPotential : float.NaN;
                if (script.UsesiRComp)
                    script.Builder.Add(new ScriptLine(MSCommands.SetiRCompensation, ConvertValue(method.IRDropCompRes), script._indentation));
                script.Builder.Add(new ScriptLine(MSCommands.SetCellPotential, ConvertValue(potential), script._indentation));
                script.Builder.Add(new ScriptLine(MSCommands.SetCellOn, script._indentation));

                if (method.ConditioningTime > 0)
                    script.ApplyPotential(method.ConditioningTime, method.ConditioningPotential, MeasurementLoopStages.Pretreatment, false, string.Empty, false);
                if (method.DepositionTime > 0)
                    script.ApplyPotential(method.DepositionTime, method.DepositionPotential, MeasurementLoopStages.Pretreatment, false, string.Empty, false);
            }

            // The cell is always switched off before the OCP measurement, with or without
            // pretreatment, and compensation is reset to 0 once it has been used.
            script.Builder.Add(new ScriptLine(MSCommands.SetCellOff, script._indentation));
            if (script.HasPretreatment && script.UsesiRComp)
                script.Builder.Add(new ScriptLine(MSCommands.SetiRCompensation, ConvertValue(0), script._indentation));

            // OCP uses the last supported current range and potential autoranging over the full
            // supported span, starting at its largest range.
            script.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(capabilities.SupportedRanges.Last(), capabilities, script._indentation, PckIDs.CURRENT));
            script.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(
                new AutoRangingPotential(capabilities.SupportedPotentialRanges.Min(), capabilities.SupportedPotentialRanges.Max(), capabilities.SupportedPotentialRanges.Max(), capabilities.SupportedPotentialRanges.ToList()),
                capabilities, script._indentation, PckIDs.POTENTIAL_WE_RE));

            // OCP is sampled every DefaultIntervalTime (0.2 s) for up to OCPMaxOCPTime seconds,
            // and each sample is sent to the host.
            var args = new[] { script.Parameters.OCPPotentialVariable, ConvertValue(DefaultIntervalTime), ConvertValue(method.OCPMaxOCPTime) };
            script.Builder.Add(new ScriptLine(MSCommands.OpenCircuitPotentiometry, args, script._indentation));
            var ocpVariables = new List<string>() { script.Parameters.OCPPotentialVariable };
            script._indentation++;
            script.SendPacket(ocpVariables);
            script._indentation--;
            script.Builder.Add(new ScriptLine(MSCommands.EndLoop, script._indentation));

            script.FinishScript();
            return script;
        }

        /// <summary>
        /// Creates a script that only contains the on-finished actions of a method, for consecutive multiplexer measurements.
        /// </summary>
        public static MethodScript ConsecutiveMuxOnFinishedScript(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities)
        {
            if (method is null)
                throw new ArgumentNullException(nameof(method));
            // Only the cell-on branch of SetOnFinishedBody has something to write, so any other
            // method is rejected.
            if (!method.CellOnAfterMeasurement)
                throw new ArgumentException("The method does not keep the cell on after the measurement.");

            MethodScript script = new CustomMethodScript(capabilities);
            script.Method = method;
            // ForEditor is set before BeginScript, so SaveToNVM decides between LoadScript and
            // BeginScript here.
            script.ForEditor = true;
            script.BeginScript();
            script.SetOnFinishedBody();
            script.FinishScript();
            return script;
        }
        #endregion


        #region abstract methods 
        /// <summary>
        /// Sets the actual method loop.
        /// </summary>
        protected abstract void SetMethodLoop();

        /// <summary>
        /// Sets the additional variable.
        /// </summary>
        protected abstract string[] MeasureExtraVariable(out List<ScriptLine> scriptLines);

        /// <summary>
        /// Sets the cell on / off.
        /// </summary>
        /// <param name="cellOn">Flag to turn the cell on or off.</param>
        /// <param name="value">The value of the potential / current.</param>
        /// <param name="vsOCP">Flag to indicate whether this is vs OCP.</param>
        protected abstract void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false);
        /// <summary>
        /// Allows customizing the equilibration step.
        /// </summary>
        protected abstract void SetEquilabration();
        /// <summary>
        /// Implement this function to set the minimum range (<paramref name="iRanging"/>.<see cref="Ranging.StartCurrentRange"/>)
        /// and allowed range (<paramref name="iRanging"/>.<see cref="Ranging.MaximumCurrentRange"/>).
        /// Also see <see cref="ClampRange(Ranging, string, string)"/>.
        /// </summary>
        protected abstract void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false);
        #endregion


        #region virtual methods
        /// <summary>
        /// Builds the script from the set method.
        /// </summary>
        private void BuildScript()
        {
            if (this.Method is null)
                throw new NullReferenceException("A method is required to build the script.");

            this.BeginScript();
            this.SetMethod();
            this.FinishScript();
        }

        /// <summary>
        /// Rebuilds the script with details from the set method and reinitializes the script building state.
        /// The script from the method is set again.
        /// </summary>
        public virtual void RebuildScript()
        {
            //reset builder state
            this._indentation = 0;
            // Indentation and lines are cleared before derived state is reset and the script is
            // built again from the current method.
            this.Builder.Clear();
            this.ReinitializeState();
            this.BuildScript();
        }

        /// <summary>
        /// Resets the state of derived script builders before the script is rebuilt.
        /// </summary>
        protected virtual void ReinitializeState() { }

        /// <summary>
        /// Builds the body of the script: the setup, the pre-measurement steps, the method loop and the on-finished actions.
        /// </summary>
        protected virtual void SetMethod()
        {
            this.InitializeScript();
            this.SetPremeasurement();
            // Calculated variables start again here, after the pre-measurement loops, so the
            // measurement's time and charge begin at 0.
            this.InitCalculatedVariables(MeasurementLoopStages.Measurement);
            // The start trigger fires after pretreatment and equilibration, at the start of the
            // measurement loop.
            this.SetDigitalTriggerOnStart();
            this.SetMethodLoop();
            this.SetOnFinished();
        }

        /// <summary>
        /// Writes the setup of the script: storage, display, variables, triggers, channel, mode, bandwidth and ranges.
        /// </summary>
        private void InitializeScript()
        {
            // With hibernation the file is opened inside the hibernation loop, by
            // SetHibernateLoop, so each wake-up writes its own file.
            if (!Hibernate)
                OpenDeviceFile();
            if (ForEditor)
                SetSwitchBox();
            SetTouchScreenTitle();
            SendVersusOCPString();
            SetHWSync();
            SetMainsFrequencyNoiseReduction();
            DeclareVariables(TechniqueSpecificVariables());
            DeclareExtraVariables();
            // DeclareArrays fills _muxChannels, which SetMuxForEachMethod below iterates, so the
            // array declaration must stay ahead of the mux loop setup or the list is still null.
            DeclareArrays(TechniqueSpecificArrays());
            SetGPIOTrigger();
            // The hibernation loop opens before the mux loop, so the mux loop is nested inside it.
            // SetHibernateOnFinished closes them in reverse order.
            if (ForEditor)
                SetHibernateLoop();
            if (ForEditor)
                SetMuxForEachMethod();
            // The channel is selected before mode, bandwidth and ranges so those settings apply to
            // it.
            SelectChannel(PGStatChannel);
            SetPGStatMode(PGStatMode);
            SetBandwidth();
            if (UsesBiPot)
                SetupBiPot();
            if (Capabilities is EmStatPicoCapabilities && !(this.Method is MixedMode))
                SetRangeMinMax(this.Method);
            // When only the versus-OCP step runs first, MeasureOCP sets the ranges itself, both
            // for the OCP measurement and afterwards.
            if (!IncludeVersusOCP || IncludePretreatment)
                SetInputRange(this.Method.Ranging, this.Method.RangingPotential, IncludePretreatment, false);
        }

        /// <summary>
        /// Lets the instrument adjust the acquisition to the mains frequency, when supported.
        /// </summary>
        private void SetMainsFrequencyNoiseReduction()
        {
            if (Capabilities.SupportsMainsFrequencyNoiseReduction)
            {
                Builder.Add(new ScriptLine(MSCommands.SetAcquisitionFracAutoAdjust, ConvertValue(CalnoRen.Method.PowerFreq), _indentation));
            }
        }

        /// <summary>
        /// Configures the switch box of a MUX8-R2 multiplexer.
        /// </summary>
        private void SetSwitchBox()
        {
            if (Capabilities.MuxModel != MuxModel.MUX8R2)
                return;

            var muxScript = new MuxConfigScript(Capabilities, Capabilities.MuxModel, this.Method.MuxSett.GetMuxProtocolSettingsBitsMS());
            Builder.Add(muxScript.Builder[1]);
            // The mux channel is 1-based: the connection index plus one, or 1 without a
            // connection.
            int channel = ConnMS == null ? 1 : ConnMS.connectionIndex + 1;
            Builder.Add(new ScriptLine(MSCommands.SetMuxChannel, $"{channel}", _indentation));
        }

        /// <summary>
        /// Opens the file on the device to save the measurement to, when saving on the device is enabled.
        /// </summary>
        private void OpenDeviceFile()
        {
            if (!SaveToDeviceEnabled)
                return;

            SaveToDeviceFileName = CreateDeviceFileName(DateTime.Now, ForEditor && Hibernate);
            if (Capabilities is EmStatPicoCapabilities)
            {
                Builder.Add(new ScriptLine(MSCommands.ConfigGPIO, new[] { "0x1", "2" }, _indentation));
            }

            // Mode 2 is only used for a hibernating editor script on a SensitWearable; every other
            // case opens with mode 1.
            int fileMode = !ForEditor || !Hibernate ? 1 : Capabilities.DeviceType == enumDeviceType.SensitWearable ? 2 : 1;
            Builder.Add(new ScriptLine(MSCommands.FileOpen, new[] { "\"" + SaveToDeviceFileName + "\"", fileMode.ToString() }, _indentation));
            // Script output is redirected only after the file is open.
            Builder.Add(new ScriptLine(MSCommands.SetScriptOutput, "1", _indentation));
        }

        /// <summary>
        /// Creates the name of the file to save the measurement to on the device.
        /// </summary>
        private string CreateDeviceFileName(DateTime now, bool hibernating)
        {
            // Without hibernation the suffix takes the shared static counter, post-incremented, so
            // every build, including a rebuild, uses up a number for all methods.
            string suffix = hibernating ? "hib" : (CalnoRen.Method.muxChannelCode++).ToString();
            // Format: a folder named yyyyMMdd, then the method's short string, the time as HHmmss
            // and the suffix.
            return string.Format("{0:yyyyMMdd}/{1}_{2:HHmmss}_{3}", now, this.Method.ToShortString(), now, suffix);
        }

        /// <summary>
        /// Shows the name of the method on the instrument's touch screen, when supported.
        /// </summary>
        private void SetTouchScreenTitle()
        {
            if (!Capabilities.SupportsProgrammableTouchScreen)
                return;

            Builder.Add(new CustomScriptLine("display_clear", string.Empty, _indentation));
            Builder.Add(new CustomScriptLine("display_font", "1", _indentation));
            string title = this.Method.ToString();
            // Titles longer than 27 characters are split at the last space. The space itself is
            // dropped and the last word goes on the second line.
            if (title.Length > 27)
            {
                int split = title.LastIndexOf(' ');
                string firstLine = title.Substring(0, split);
                string secondLine = title.Substring(split + 1);
                Builder.Add(new CustomScriptLine("display_text", "\"" + firstLine + "\"", _indentation));
                Builder.Add(new CustomScriptLine("display_text", "\"" + secondLine + "\"", _indentation));
            }
            else
            {
                Builder.Add(new CustomScriptLine("display_text", "\"" + this.Method.ToString() + "\"", _indentation));
            }
            Builder.Add(new CustomScriptLine("display_refresh", string.Empty, _indentation));
        }

        /// <summary>
        /// Enables the hardware channel synchronization when requested.
        /// </summary>
        private void SetHWSync()
        {
            if (UseHWSync)
            {
                Builder.Add(new ScriptLine(MSCommands.SetChannelSync, 1, _indentation));
            }
        }

        /// <summary>
        /// Enables or disables the iR drop compensation, when used.
        /// </summary>
        protected void ToggleiRCompensation(bool enable)
        {
            if (!UsesiRComp)
                return;

            if (enable)
                Builder.Add(new ScriptLine(MSCommands.SetiRCompensation, ConvertValue(this.Method.IRDropCompRes), _indentation));
            else
                Builder.Add(new ScriptLine(MSCommands.SetiRCompensation, ConvertValue(0), _indentation));
        }

        /// <summary>
        /// Toggles the iR drop compensation, based on the last compensation command in the script.
        /// </summary>
        protected void ToggleiRCompensation()
        {
            if (!UsesiRComp)
                return;

            // The last compensation line decides the toggle. If there is none, or it carries the
            // "0" written by ConvertValue(0), compensation is switched on; any other value
            // switches it off.
            if (Builder.All(line => line.Command != MSCommands.SetiRCompensation))
                ToggleiRCompensation(true);
            else if (Builder.Last(line => line.Command == MSCommands.SetiRCompensation).Args.Contains("0"))
                ToggleiRCompensation(true);
            else
                ToggleiRCompensation(false);
        }

        /// <summary>
        /// Writes the pre-measurement steps: pretreatment, versus-OCP measurement and equilibration.
        /// </summary>
        private void SetPremeasurement()
        {
            if (IncludePretreatment)
            {
                // With versus OCP, ranges are not reset after pretreatment because MeasureOCP sets
                // and restores them.
                SetPretreatment(!IsVersusOCP);
                if (IsVersusOCP)
                {
                    // The cell is switched off at 0 V to measure OCP, then switched on again
                    // relative to the measured OCP.
                    SetCell(false, 0f);
                    MeasureOCP();
                    SetCell(true, float.NaN, true);
                }
                else if (this.Method is OpenCircuitPotentiometry)
                {
                    // An OCP method measures with the cell off after pretreatment, so the method
                    // bandwidth is applied here directly.
                    SetCell(false, 0f);
                    if (!this.Method.OverrideBandwidth && HasPremeasurement && IsPremeasurementBandwidthFactor10Larger)
                        SetBandwidth(this.Method.Bandwidth);
                }
            }
            else
            {
                if (IncludeVersusOCP)
                {
                    SetCell(false, 0f);
                    MeasureOCP();
                }
                // Without an equilibration step nothing else switches from the pre-measurement
                // bandwidth, so the method bandwidth is set before the cell turns on.
                if (!this.Method.OverrideBandwidth && IsPremeasurementBandwidthFactor10Larger && SupportsEquilibration && !HasEquilibration)
                    SetBandwidth(this.Method.Bandwidth);
                SetCell(!(this.Method is OpenCircuitPotentiometry), float.NaN, IsVersusOCP);
            }

            SetEquilabration();

            // With equilibration the pre-measurement bandwidth is kept through it and the method
            // bandwidth is applied afterwards.
            if (!this.Method.OverrideBandwidth && HasPremeasurement && IsPremeasurementBandwidthFactor10Larger && SupportsEquilibration && HasEquilibration)
                SetBandwidth(this.Method.Bandwidth);
        }

        /// <summary>
        /// Gets a list of additional variables to be declared for the current MethodScript.
        /// </summary>
        /// <returns>List of variable names</returns>
        protected virtual List<string> TechniqueSpecificVariables() { return new List<string>(); }

        /// <summary>
        /// Gets a list of additional arrays to be declared for the current MethodScript.
        /// </summary>
        /// <returns>List of variable names</returns>
        protected virtual List<(string arrayName, int size)> TechniqueSpecificArrays() { return new List<(string arrayName, int size)>(); }

        /// <summary>
        /// Initialize bypass version of initial current value and charge variable when any over- or under-charge limit is present.
        /// </summary>
        protected virtual void InitCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            this.InitTimeDataVariable(currentMeasurementLoopStage);
        }

        /// <summary>
        /// Initialize time data variable when <see cref="AddTimeData"/> is set.
        /// </summary>
        protected virtual void InitTimeDataVariable(MeasurementLoopStages currentMeasurementLoopStage)
        {
            if (!AddTimeData)
                return;

            this.Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new[] { Parameters.TimeVariable, MethodScript.ConvertValue(0), GetPckChar(PckIDs.TIME) }, this._indentation));
        }

        /// <summary>
        /// Initialize bypass version of initial current value and charge variable when any over- or under-charge limit is present.
        /// </summary>
        protected void InitChargeVariables(IChargeLimits chargeLimits)
        {
            if (chargeLimits.UseChargeLimitMax || chargeLimits.UseChargeLimitMin)
            {
                //Variable containing the charge value
                Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new[] { Parameters.ChargeVariable, MethodScript.ConvertValue(0), GetPckChar(PckIDs.MISC_GENERIC1) }, _indentation));
                // Both start at 0, so the first step integrates from zero current: (0 + I) / 2 *
                // dt.
                Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new[] { Parameters.PreviousCurrentValue, MethodScript.ConvertValue(0), GetPckChar(PckIDs.MISC_GENERIC1) }, _indentation));
            }
        }

        /// <summary>
        /// Update bypass version of initial current value and charge variable when any over- or under-charge limit is present.
        /// </summary>
        protected virtual void UpdateCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            this.UpdateTimeDataVariable(currentMeasurementLoopStage);
        }

        /// <summary>
        /// overloaded function, with optional parameter user-defined interval
        /// </summary>
        /// <param name="currentMeasurementLoopStage"></param>
        /// <param name="interval">interval time in seconds</param>
        protected virtual void UpdateTimeDataVariable(MeasurementLoopStages currentMeasurementLoopStage, float? interval = null)
        {
            if (!AddTimeData)
                return;

            if (!interval.HasValue)
                interval = Method.GetIntervalTime(Capabilities);

            Builder.Add(new ScriptLine(MSCommands.AddVariable, new[] { Parameters.TimeVariable, ConvertValue(interval.Value, 0) }, _indentation));
        }

        /// <summary>
        /// Update bypass version of initial current value before next summation point, and clean up charge variable when limits are present.
        /// </summary>
        /// <param name="chargeLimits"></param>
        protected void UpdateChargeVariable(IChargeLimits chargeLimits)
        {
            if (chargeLimits.UseChargeLimitMax || chargeLimits.UseChargeLimitMin)
            {
                Builder.Add(new ScriptLine(MSCommands.AddVariable, new[] { Parameters.PreviousCurrentValue, Parameters.CurrentVariable }, _indentation));
                Builder.Add(new ScriptLine(MSCommands.DivideVariable, new[] { Parameters.PreviousCurrentValue, "2" }, _indentation));
                Builder.Add(new ScriptLine(MSCommands.MultiplyVariable, new[] { Parameters.PreviousCurrentValue, ConvertValue(chargeLimits.IntervalTime, 0) }, _indentation));
                Builder.Add(new ScriptLine(MSCommands.AddVariable, new[] { Parameters.ChargeVariable, Parameters.PreviousCurrentValue }, _indentation));
                Builder.Add(new ScriptLine(MSCommands.CopyVariable, new[] { Parameters.CurrentVariable, Parameters.PreviousCurrentValue }, _indentation));
            }
        }

        /// <summary>
        /// Create the script for a method loop (like chronoamperometry), but not waiting for
        /// the sample interval time (so use your own time control mechanism).
        /// </summary>
        /// <param name="methodLoop">The MethodScript command for the loop (e.g. ChronoAmperometry)</param>
        /// <param name="args">Arguments of the loop: start and equilibration / reverse potential and scanrate / etc..</param>
        /// <param name="sendData">Send data to the host during the loop. False when digitally triggering a device for example.</param>
        /// <param name="optimalDefaultVariables"> List of variables to be measured and reported in each loop step. </param>
        /// <param name="currentMeasurementLoopStage"> Whether to perform a pretreatment step or measurement loop. </param>
        protected void SetMethodLoop(MSCommands methodLoop, string[] args, bool sendData = true, List<string> optimalDefaultVariables = null, MeasurementLoopStages currentMeasurementLoopStage = MeasurementLoopStages.Measurement)
        {
            // The list is modified below (time inserted at the front, extra names appended), so a
            // list passed by the caller comes back changed.
            var variables = optimalDefaultVariables ?? Method.GetMSVariableNames(Capabilities);

            // Extra-value lines are built one level deeper because they end up inside the loop.
            // args can grow before the loop line itself is written below.
            _indentation++;
            var newScriptLines = SetExtraValues(ref args, ref variables, currentMeasurementLoopStage);
            _indentation--;

            Builder.Add(new ScriptLine(methodLoop, args, _indentation));
            _indentation++;
            foreach (var line in newScriptLines)
            {
                Builder.Add(line);
            }
            // Order inside the loop body: extra measurements, then the packet, then the time
            // update, then limits, then the wait. Because the time is sent before
            // UpdateCalculatedVariables adds the interval, the first packet carries time 0.
            InsertTimeVariable(variables, currentMeasurementLoopStage);
            // An empty array makes SendPacket write nothing, so no empty packet is sent when
            // sendData is false.
            SendPacket(sendData ? variables.ToArray() : new string[0]);
            UpdateCalculatedVariables(currentMeasurementLoopStage);
            SetLimits(true);
            AwaitInterval();
            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndLoop, _indentation));
        }

        /// <summary>
        /// Functionality to await next interval. This is intended to allow changing behaviour when sweeping rapidly or when running multisine EIS.
        /// </summary>
        protected virtual void AwaitInterval() { }

        /// <summary>
        /// Insert time variable after potential and current.
        /// </summary>
        /// <param name="variables"></param>
        /// <param name="currentMeasurementLoopStage"></param>
        protected virtual void InsertTimeVariable(List<string> variables, MeasurementLoopStages currentMeasurementLoopStage)
        {
            if (!AddTimeData)
                return;

            // The time variable goes first in the packet, ahead of potential and current.
            variables.Insert(0, Parameters.TimeVariable);
        }

        /// <summary>
        /// Appends optional arguments, containing the script lines for the EM Stat and adds the variable destination names to the variables list, to be used in the output.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="variables"></param>
        protected List<ScriptLine> SetExtraValues(ref string[] args, ref List<string> variables, MeasurementLoopStages currentMeasurementLoopStage)
        {
            AppendOptionalExtraValueArgs(ref args, ref variables, currentMeasurementLoopStage);
            List<ScriptLine> sl;
            variables.AddRange(MeasureExtraVariable(out sl));
            return sl;
        }

        /// <summary>
        /// Appends optional arguments and add the variable destination names to the variables list, to be used in the output.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="variables"></param>
        protected void AppendOptionalExtraValueArgs(ref string[] args, ref List<string> variables, MeasurementLoopStages currentMeasurementLoopStage)
        {
            var newArgs = new List<string>();
            newArgs.AddRange(args);
            AppendOptionalExtraValueArgs(newArgs, ref variables, currentMeasurementLoopStage);
            args = newArgs.ToArray();
        }

        /// <summary>
        /// Appends optional arguments and add the variable destination names to the variables list, to be used in the output.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="variables"></param>
        protected virtual void AppendOptionalExtraValueArgs(List<string> args, ref List<string> variables, MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Concurrent sampling and MeasureExtraVariable are complementary. When the device
            // samples extra values concurrently they become loop arguments here and
            // MeasureExtraVariable returns nothing; otherwise this returns early and
            // MeasureExtraVariable writes separate measure lines.
            if (!Capabilities.SupportsConcurrentSamplingOfExtraValues(this.Method.ExtraValueMsk))
                return;

            // Only EmStatPico uses a second channel index: 0 for Ch0, 1 otherwise. Every other
            // device always uses index 0 in the m<channel> argument.
            int curChannel = Capabilities is EmStatPicoCapabilities ? (Method.SelectedPotentiostatChannel == PotentionstatChannels.Ch0 || (int)Method.SelectedPotentiostatChannel == 0 ? 0 : 1) : 0; //use index of pgstat command format

            //always measure-bipot when recording bipot
            if (UsesBiPot)
            {
                args.Add(string.Format("m{0},{1},{2}", curChannel, GetPckChar(PckIDs.CURRENT_BIPOT), Parameters.BipotCurrentVarialble));
                variables.Add(Parameters.BipotCurrentVarialble);
            }

            var supportedOptValues = Capabilities.GetSupportedExtraValues(this.Method);

            var optValue = Method.ExtraValueMsk & supportedOptValues;

            //Auxiliary input
            if ((optValue & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Capabilities.SupportsAuxiliary)
            {
                args.Add(string.Format("m{0},{1},{2}", curChannel, GetPckChar(PckIDs.AIN0), Parameters.AuxiliaryVariable));
                variables.Add(Parameters.AuxiliaryVariable);
            }
            //CE potential
            if ((optValue & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential && currentMeasurementLoopStage == MeasurementLoopStages.Measurement)
            {
                args.Add(string.Format("m{0},{1},{2}", curChannel, GetPckChar(PckIDs.POTENTIAL_WE_CE), Parameters.CEPotentialVariable));
                variables.Add(Parameters.CEPotentialVariable);
            }
            //RE potential
            if ((optValue & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE && currentMeasurementLoopStage == MeasurementLoopStages.Measurement)
            {
                args.Add(string.Format("m{0},{1},{2}", curChannel, GetPckChar(PckIDs.POTENTIAL_WE_RE), Parameters.REPotentialVariable));
                variables.Add(Parameters.REPotentialVariable);
            }
            //WE current
            if ((optValue & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE && currentMeasurementLoopStage == MeasurementLoopStages.Measurement)
            {
                args.Add(string.Format("m{0},{1},{2}", curChannel, GetPckChar(PckIDs.CURRENT), Parameters.WECurrentVariable));
                variables.Add(Parameters.WECurrentVariable);
            }

            //SE2 as RE or WE
            if ((optValue & ExtraValueMask.SE2vsXPotential) == ExtraValueMask.SE2vsXPotential && currentMeasurementLoopStage == MeasurementLoopStages.Measurement)
            {
                string variable = this.Method.SE2vsXChannel == SE2vsXChannels.SEvsSE2? Parameters.SEvsSE2PotentialVariable : Parameters.REvsSE2PotentialVariable;
                string channel = GetPckChar(this.Method.SE2vsXChannel == SE2vsXChannels.SEvsSE2 ? PckIDs.POTENTIAL_SE2_RE : PckIDs.POTENTIAL_WE_SE2);
                args.Add(string.Format("m{0},{1},{2}", curChannel, channel, variable));
                variables.Add(variable);
            }
        }

        /// <summary>
        /// Append ScriptLines and variable names for client side measurements.
        /// </summary>
        /// <param name="stepMeasuringTime"></param>
        /// <param name="scriptLines"> The ScriptLines to be used. </param>
        /// <returns>The variable destination names.</returns>
        protected string[] MeasureExtraVariable(float stepMeasuringTime, out List<ScriptLine> scriptLines)
        {
            var args = new List<string>();
            scriptLines = new List<ScriptLine>();

            // This is the mirror of the check in AppendOptionalExtraValueArgs, so each extra value
            // is measured by exactly one of the two paths.
            if (Capabilities.SupportsConcurrentSamplingOfExtraValues(this.Method.ExtraValueMsk))
                return args.ToArray();

            var supportedOptValues = Capabilities.GetSupportedExtraValues(this.Method);
            var optValue = Method.ExtraValueMsk & supportedOptValues;

            //backward compatibility fix:
            //SE2 was possibled to set in the OptionalValues mask for instruments that had "SupportsAuxiliary = false"
            //since this value was only used for SE2, it's safe to remove when it's in the mask for an instrument that doesn't support SE2
            //SE2 has it's own mask value in latest instruments.
            //here we force it to be ignored when unsupported, so aux doesn't get measured
            if ((optValue & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && !Capabilities.SupportsAuxiliary)
                optValue &= ~ExtraValueMask.AuxInput;

            int nOptValues = Enum<ExtraValueMask>.GetFlagCount(optValue);
            // The interval is split over the extra values. Example: a 0.1 s interval,
            // stepMeasuringTime 2 and two extra values give 0.025 s per measure line. With no
            // flags set the count is 0 and the float division gives infinity, but then no line
            // uses stepTime.
            float stepTime = Method.GetIntervalTime(Capabilities) / stepMeasuringTime / nOptValues;

            //Auxiliary input
            if ((optValue & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput)
            {
                scriptLines.Add(new ScriptLine(MSCommands.MeasureDataPoint, new[] { ConvertValue(stepTime, 0), Parameters.AuxiliaryVariable, GetPckChar(PckIDs.AIN0) }, _indentation));
                args.Add(Parameters.AuxiliaryVariable);
            }
            //CE potential
            if ((optValue & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential)
            {
                scriptLines.Add(new ScriptLine(MSCommands.MeasureDataPoint, new[] { ConvertValue(stepTime, 0), Parameters.CEPotentialVariable, GetPckChar(PckIDs.POTENTIAL_WE_CE) }, _indentation));
                args.Add(Parameters.CEPotentialVariable);
            }
            //extra bipot current
            if (UsesBiPot)
            {
                // The bipot current gets no measure line here, only a packet slot; its value has
                // to come from the loop command itself. The packet order here (aux, CE, bipot, RE,
                // WE) differs from the concurrent path, so readers must go by the returned
                // variable list.
                args.Add(Parameters.BipotCurrentVarialble);
            }
            //RE potential
            if ((optValue & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE)
            {
                scriptLines.Add(new ScriptLine(MSCommands.MeasureDataPoint, new[] { ConvertValue(stepTime, 0), Parameters.REPotentialVariable, GetPckChar(PckIDs.POTENTIAL_WE_RE) }, _indentation));
                args.Add(Parameters.REPotentialVariable);
            }
            //WE current
            if ((optValue & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
            {
                scriptLines.Add(new ScriptLine(MSCommands.MeasureDataPoint, new[] { ConvertValue(stepTime, 0), Parameters.WECurrentVariable, GetPckChar(PckIDs.CURRENT) }, _indentation));
                args.Add(Parameters.WECurrentVariable);
            }
            return args.ToArray();
        }

        /// <summary>
        /// Writes the actions to take at the end of the measurement.
        /// </summary>
        protected void SetOnFinished()
        {
            if (ForEditor && Hibernate)
            {
                SetHibernateOnFinished();
            }
            // Switch box is multiplexed per end-of-each-sweep within the method script
            else if (!ForEditor && Method.MuxMethod == MuxMethod.Sequentially)
            {
                Builder.Add(new ScriptLine(MSCommands.OnFinished, _indentation));
                _indentation++;
                this.SetDigitalTriggerOnFinish();
                FinishSaveOnDevice();
            }
            else
            {
                // The mux loop must be closed before the on-finished block opens, so the block
                // runs once after all channels.
                if (ForEditor)
                    FinishMuxForEachMethod();

                Builder.Add(new ScriptLine(MSCommands.OnFinished, _indentation));
                // The on-finished block is never closed here; everything added afterwards is
                // indented inside it.
                _indentation++;
                this.SetDigitalTriggerOnFinish();
                FinishSaveOnDevice();
                SetOnFinishedBody();
            }
        }

        /// <summary>
        /// Called at the method script start; inserts the trigger-out command to trigger on method started.
        /// The method's `UseTriggerOnStart` and `TriggerValueOnStart` determine if and which value to put on the preconfigured bits.
        /// Can be overriden when required for a technique, e.g. mixed-measurement modes that can switch technique mid-way.
        /// </summary>
        protected virtual void SetDigitalTriggerOnStart()
        {
            SetDigitalTrigger(Method.UseTriggerOnStart, Method.TriggerValueOnStart);
        }

        /// <summary>
        /// Called by ScriptOnFinished at the method script end; inserts the trigger-out command to trigger on method end.
        /// The method's `UseTriggerOnFinish` and `TriggerValueOnFinish` determine if and which value to put on the preconfigured bits.
        /// This method may also be used for any other purpose.
        /// </summary>
        protected virtual void SetDigitalTriggerOnFinish()
        {
            SetDigitalTrigger(Method.UseTriggerOnFinish, Method.TriggerValueOnFinish);
        }

        /// <summary>
        /// Called at the method script start; sets up the GPIO lines to be used as start and end triggers.
        /// </summary>
        private void SetGPIOTrigger()
        {
            // Nothing is written unless advanced triggering is supported and at least one trigger
            // option is enabled.
            if (!IsAvancedTriggeringEnabled) //checks whether user requested it in GUI, in default
                return;

            // All supported digital output lines are configured as outputs, with the mask written
            // in lowercase hexadecimal.
            Builder.Add(new ScriptLine(MSCommands.ConfigGPIO, new[] { $"0x{Capabilities.SupportedDigitalOutputLineMask:x}", "1" }, _indentation));

        }

        /// <summary>
        /// Called at the method script start and end, to trigger an external event at the start and end of a method.
        /// Writes the trigger value; assumes <see cref="Method.UseTriggerOnStart"/> or <see cref="Method.UseTriggerOnFinish"/> is `true`.
        /// If not supported or not requested, no command is written. Value is not range-checked.
        /// <paramref name="useTrigger"/>: Use the trigger?
        /// <paramref name="triggerGPIOValue"/>: Number to write to the GPIO (4-bit port)
        /// </summary>
        protected void SetDigitalTrigger(bool useTrigger, int triggerGPIOValue)
        {
            if (!SupportsAdvancedTriggering || !useTrigger)
            {
                return;
            }
            Builder.Add(new ScriptLine(MSCommands.SetGPIO, $"0x{triggerGPIOValue:x}", _indentation));
        }

        /// <summary>
        /// Sets up the hibernation loop, in MethodScript Editor.
        /// </summary>
        private void SetHibernateLoop()
        {
            if (!ForEditor || !Hibernate)
                return;

            // Loop condition "1" never ends by itself; each pass hibernates, wakes, opens a file
            // and measures.
            Builder.Add(new ScriptLine(MSCommands.BeginLoop, new string[] { "1" }, _indentation));
            _indentation++;

            //device goes to idle when switching on nonvolatile
            if (Method.CellOnAfterMeasurement)
            {
                SetPGStatMode(PGStatModes.LowSpeed);
                SetBandwidth(Method.Bandwidth);
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.Ranging, this.Capabilities, this._indentation, PckIDs.CURRENT));
                SetCell(true, Method.StandbyPotential);
            }
            else
            {
                SetPGStatMode(PGStatModes.DACOff);
                SetCell(false);
            }

            //hibernate
            Builder.Add(new ScriptLine(MSCommands.Hibernate, new string[] { $"0x{(int)HibernateWakeOnTriggers:x}", ConvertValue(HibernateForSeconds, 0) }, _indentation));

            OpenDeviceFile();
        }
        /// <summary>
        /// Finishes the hibernation loop, in MethodScript Editor.
        /// </summary>
        private void SetHibernateOnFinished()
        {
            if (!ForEditor || !Hibernate)
                return;

            // Closing order mirrors opening: mux loop, then the per-wake file, then the
            // hibernation loop.
            FinishMuxForEachMethod();
            FinishSaveOnDevice();
            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndLoop, _indentation));

            if (SaveToDeviceEnabled)
            {
                // The file is also closed in the on-finished block.
                Builder.Add(new ScriptLine(MSCommands.OnFinished, _indentation));
                Builder.Add(new ScriptLine(MSCommands.FileClose, _indentation));
            }
        }

        /// <summary>
        /// Set the multiplexer to cycle through enabled MethodSet channels when checked in the Method Editor
        /// </summary>
        private void SetMuxForEachMethod()
        {
            if (!ForEditor || Method.MuxMethod != MuxMethod.Sequentially)
                return;

            //fill the array with the enabled channels
            int index = 0;
            foreach (int channel in _muxChannels)
            {
                Builder.Add(new ScriptLine(MSCommands.SetArrayElement, new string[] { Parameters.MuxChannelArray, $"{index++}", $"{channel}" }, _indentation));
            }

            //initialize the loop index to zero
            Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new string[] { Parameters.PinVariable, "0", GetPckChar(PckIDs.LOOPINDEX) }, _indentation));

            //loop over all enabled channels
            Builder.Add(new ScriptLine(MSCommands.BeginLoop, new string[] { Parameters.PinVariable, "<", _muxChannels.Count.ToString() }, _indentation));
            // Indentation stays one level deeper until FinishMuxForEachMethod writes the matching
            // EndLoop.
            _indentation++;

            //set channel to be measured
            Builder.Add(new ScriptLine(MSCommands.SetMuxChannel, Parameters.MuxChannelArray + "(" + Parameters.PinVariable + ")", _indentation));

            //increment by one
            Builder.Add(new ScriptLine(MSCommands.AddVariable, new string[] { Parameters.PinVariable, "1" }, _indentation));
        }

        private void FinishMuxForEachMethod()
        {
            if (!ForEditor || Method.MuxMethod != MuxMethod.Sequentially)
                return;

            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndLoop, _indentation));
        }

        private void FinishSaveOnDevice()
        {
            if (SaveToDeviceEnabled)
            {
                Builder.Add(new ScriptLine(MSCommands.FileClose, _indentation));
            }
        }

        /// <summary>
        /// Function called at beginning of ScriptOnFinished. To be overriden if different action is needed.
        /// </summary>
        protected virtual void SetOnFinishedBody()
        {
            // With the cell kept on, the cell idles at the standby potential with the idle
            // bandwidth, and the stirrer is started again if used.
            if (this.Method.CellOnAfterMeasurement)
            {
                //galvanostatic mode causes a crash on devices when attempting to set it to IDLE afterwards
                if (PGStatMode == PGStatModes.GalvanoStatic)
                {
                    // 3 is the number SetPGStatMode writes for HighSpeed. The mode is switched
                    // here before the idle bandwidth and the standby cell-on below.
                    Builder.Add(new ScriptLine(MSCommands.SetPGStatMode, 3, _indentation));
                    Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.Ranging, this.Capabilities, this._indentation, PckIDs.CURRENT));
                }
                SetBandwidth(this.IdleBandwidth);
                this.SetCell(true, this.Method.StandbyPotential);

                if (Method.UseStirrer)
                    SetStirrer(true);
            }
            else
            {
                SetCell(false);
            }
        }

        /// <summary>
        /// Create the script for a generic loop that runs a certain function n times OR while a condition is/isn't met
        /// </summary>
        /// <param name="innerLoopFunc">
        /// The actions to be carried out in the loop.
        /// Variable <see cref="MethodScriptParameters.IndexVariable"/> is declared in <see cref="MethodScript.DeclareVariables(IEnumerable{string})"/> (usable in this function but not otherwise).
        /// </param>
        /// <param name="n">Number of times to loop this inner loop.</param>
        /// <param name="overrideEndCondition">
        /// Override the repetitions with this generic loop. Caller manually ends/settles on the amount of repetitions.
        /// </param>
        protected void SetGenericLoop(Action innerLoopFunc, int n = 0, bool overrideEndCondition = false)
        {
            // n must be at least 1 unless the caller ends the loop itself.
            if (!overrideEndCondition && n <= 0)
                throw new ArgumentOutOfRangeException($"{nameof(n)} must be >0");

            SetGenericLoop(innerLoopFunc, ConvertValue(n), overrideEndCondition);
        }

        /// <summary>
        /// <param name="innerLoopFunc">
        /// The actions to be carried out in the loop.
        /// Variable <see cref="Parameters.IndexVariable"/> is declared in <see cref="MethodScript.DeclareVariables(IEnumerable{string})"/> (usable in this function but not otherwise).
        /// </param>
        /// <param name="nIter">n iterations</param>
        /// <param name="overrideEndCondition">
        /// Override the amount of repetitions with this generic loop. Caller manually ends/settles on the amount of repetitions.
        /// <param name="incrementLast">Determines the order of the operations, if one wishes to increment after the inner loop. <see cref="increment"/> must be true. If false, the loop will increment before the inner loop. </param>
        /// <param name="increment">Default behaviour will be to increment the loop iterator. It can be disabled here. <see cref="incrementLast"/> must be false </param>
        /// <param name="index">Default behaviour will use <see cref="Parameters.IndexVariable"/> to define the loop. It can be modifed here by a variable already declared in <see cref="TechniqueSpecificVariables()"/></param>
        /// </summary>
        protected void SetGenericLoop(Action innerLoopFunc, string nIter, bool overrideEndCondition = false, bool incrementLast = true, bool increment = true, string index = null)
        {
            // A null or empty index falls back to IndexVariable.
            index = string.IsNullOrEmpty(index) ? Parameters.IndexVariable : index;

            if (!overrideEndCondition)
            {
                // The index must be among the names TechniqueSpecificVariables returns, otherwise
                // this throws. SendAlternatingMuxCAPacket relies on this with IndexVariable, so
                // techniques using alternating mux must declare it.
                if (!TechniqueSpecificVariables().Contains(index))
                    throw new Exception("Must declare index variable in TechniqueSpecificVariables method!");

                Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new string[] { index, "0", GetPckChar(PckIDs.LOOPINDEX) }, _indentation));
                Builder.Add(new ScriptLine(MSCommands.BeginLoop, new string[] { index, "<", nIter }, _indentation));
                _indentation++;
                // The increment goes before the body only when incrementLast is false and
                // increment is true. With both false the index never changes.
                if (!incrementLast & increment)
                    Builder.Add(new ScriptLine(MSCommands.AddVariable, new string[] { index, "1" }, _indentation));
            }
            else
            {
                // With overrideEndCondition the loop runs until the body breaks out; n and nIter
                // are ignored.
                Builder.Add(new ScriptLine(MSCommands.BeginLoop, new string[] { "1" }, _indentation));
                _indentation++;
            }

            innerLoopFunc();

            if (!overrideEndCondition && incrementLast & increment)
                Builder.Add(new ScriptLine(MSCommands.AddVariable, new string[] { index, "1" }, _indentation));

            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndLoop, _indentation));
        }

        /// <summary>
        /// Create the script for a custom loop that runs for a certain time until a limit is reached.
        /// </summary>
        /// <param name="innerLoopFunc">
        /// The actions to be carried out in the loop.
        /// Variable <see cref="Parameters.ExtraVariable"/> is declared and ready for use (elapsed time).
        /// </param>
        /// <param name="interval">Screen refresh or update interval</param>
        /// <param name="runtime">Maximum runtime for sweep</param>
        /// <param name="intervalFirstStep">if >= 0: Use in first sweep step measurement. This parameter should be the remaining time of the first interval => (interval - scanNotIncludedInFirstStep*stepSize) </param>
        protected void SetTimedLoop(Action innerLoopFunc, float interval, float runtime, float intervalFirstStep = -1)
        {
            bool isSetInterval;

            // ExtraVariable carries the elapsed time and must be declared through
            // TechniqueSpecificVariables.
            if (!TechniqueSpecificVariables().Contains(Parameters.ExtraVariable))
                throw new Exception("Must declare extra variable in TechniqueSpecificVariables method!");

            if (interval < 0)
                throw new ArgumentOutOfRangeException($"{nameof(interval)} must be greater or equal than 0");

            if (runtime < 0)
                throw new ArgumentOutOfRangeException($"{nameof(runtime)} must be greater equal 0. Value 0 for infinite loop.");

            // -1 is the sentinel for "no separate first interval"; any other value arms the timer
            // with it first.
            isSetInterval = intervalFirstStep != -1;
            intervalFirstStep = intervalFirstStep == -1 ? interval : intervalFirstStep;

            Builder.Add(new ScriptLine(MSCommands.TimerSetInterval, ConvertValue(isSetInterval ? intervalFirstStep : interval), _indentation));
            Builder.Add(new ScriptLine(MSCommands.TimerStart, _indentation));
            Builder.Add(new ScriptLine(MSCommands.BeginLoop, "1", _indentation));
            _indentation++;

            Builder.Add(new ScriptLine(MSCommands.AwaitInterval, _indentation));
            if (isSetInterval)
                Builder.Add(new ScriptLine(MSCommands.SetInterval, ConvertValue(interval), _indentation));

            Builder.Add(new ScriptLine(MSCommands.TimerGet, Parameters.ExtraVariable, _indentation));

            //First is shorter compared to the other steps
            if (intervalFirstStep != 0)
                Builder.Add(new ScriptLine(MSCommands.SubtractVariable, new string[] { Parameters.ExtraVariable, ConvertValue(isSetInterval ? intervalFirstStep : interval) }, _indentation));

            innerLoopFunc();

            // The loop breaks only once elapsed time is strictly above the runtime.
            SetConditionalStatement(new string[] { Parameters.ExtraVariable, ">", ConvertValue(runtime) }, () => {
                Builder.Add(new ScriptLine(MSCommands.BreakLoop, _indentation));
            });

            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndLoop, _indentation));
        }

        /// <summary>
        /// Create the script for an if statement.
        /// </summary>
        /// <param name="condition">The condition of the if statement.</param>
        /// <param name="body">The action that contains the if body.</param>
        protected void SetConditionalStatement(string[] condition, Action body)
        {
            Builder.Add(new ScriptLine(MSCommands.If, condition, _indentation));
            _indentation++;

            body();

            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndIf, _indentation));
        }

        /// <summary>
        /// Create the script for an if else statement.
        /// </summary>
        /// <param name="condition">The condition of the if statement.</param>
        /// <param name="body">The action that contains the if body.</param>
        /// <param name="elseBody">The action that contains the else body.</param>
        protected void SetConditionalStatement(string[] condition, Action body, Action elseBody)
        {
            Builder.Add(new ScriptLine(MSCommands.If, condition, _indentation));
            _indentation++;

            body();

            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.Else, _indentation));
            _indentation++;

            elseBody();

            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndIf, _indentation));
        }

        /// <summary>
        /// Sets the limits to check within a loop. Empty by default.
        /// </summary>
        /// <param name="inMeasurement">Whether the loop is the measurement loop.</param>
        protected virtual void SetLimits(bool inMeasurement)
        {

        }

        /// <summary>
        /// Sets the limit to a given variable, and the respective action to take when exceeding a limit.
        /// </summary>
        /// <param name="variable">variable name</param>
        /// <param name="limit">limit value</param>
        /// <param name="limitAction">action to take when reaching it.</param>
        protected void SetLimits(string variable, float limit, string limitOperator, LimitAction limitAction = LimitAction.Abort)
        {
            // The stored limit is multiplied, never divided, by _limitFactor. Example: limit 1.5
            // with factor 1e-6 writes 1.5e-6 in prefix notation.
            this.SetConditionalStatement(new[] { variable, limitOperator, ConvertValue(limit * _limitFactor) }, () =>
            {
                switch (limitAction)
                {
                    case LimitAction.Break:
                        Builder.Add(new ScriptLine(MSCommands.BreakLoop, _indentation));
                        break;
                    case LimitAction.Abort:
                        Builder.Add(new ScriptLine(MSCommands.Abort, _indentation));
                        break;
                    case LimitAction.Reverse:
                        // The direction written depends only on the operator: past the upper
                        // limit (">") the scan turns back, anything else turns it forward.
                        Builder.Add(new ScriptLine(MSCommands.SetScanDir, limitOperator == ">" ? "BackwardScan" : "ForwardScan", _indentation));
                        break;
                }
            });
        }

        /// <summary>
        /// Sets the limit over set limits.
        /// </summary>
        /// <param name="variable">variable name</param>
        /// <param name="limitAction">action to take when reaching it.</param>
        protected void SetLimits(string variable, LimitAction limitAction = LimitAction.Abort)
        {
            // Max and min checks are independent; with both enabled two if blocks are written, max
            // first.
            if (Method.UseLimitMaxValue)
            {
                SetLimits(variable, Method.LimitMaxValue, ">", limitAction);
            }

            if (Method.UseLimitMinValue)
            {
                SetLimits(variable, Method.LimitMinValue, "<", limitAction);
            }
        }

        /// <summary>
        /// Clamp the set range between <paramref name="ranging"/>.<see cref="Ranging.MinimumCurrentRange"/>
        /// and <paramref name="ranging"/>.<see cref="Ranging.MaximumCurrentRange"/>.
        /// </summary>
        /// <param name="ranging"></param>
        /// <param name="variableName"></param>
        /// <param name="variableType"></param>
        protected void ClampRange(Ranging ranging, string variableName, string variableType)
        {
            var min = RangeScriptLines.ConvertRangeToInput(ranging.MinimumCurrentRange, Capabilities);
            var max = RangeScriptLines.ConvertRangeToInput(ranging.MaximumCurrentRange, Capabilities);
            // The variable is clamped into [min, max] before the range lines are written, so they
            // never see an out-of-range value.
            ClampRangeNoVariableSave(variableName, variableType, min, max);
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(ranging.MinimumCurrentRange, ranging.MaximumCurrentRange, variableName, Capabilities, this._indentation, PckIDs.CURRENT));
        }

        /// <summary>
        /// Clamp the set range between <paramref name="ranging"/>.<see cref="Ranging.MinimumPotentialRange"/>
        /// and <paramref name="ranging"/>.<see cref="Ranging.MaximumPotentialRange"/>.
        /// </summary>
        /// <param name="ranging"></param>
        /// <param name="variableName"></param>
        /// <param name="variableType"></param>
        protected void ClampRange(RangingPotential ranging, string variableName, string variableType)
        {
            var min = RangeScriptLines.ConvertRangeToInput(ranging.MinimumPotentialRange, Capabilities);
            var max = RangeScriptLines.ConvertRangeToInput(ranging.MaximumPotentialRange, Capabilities);
            ClampRangeNoVariableSave(variableName, variableType, min, max);
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(ranging.MinimumPotentialRange, ranging.MaximumPotentialRange, variableName, Capabilities, this._indentation, PckIDs.POTENTIAL_WE_RE));
        }
        private void ClampRangeNoVariableSave(string variableName, string variableType, string min, string max)
        {
            // Two separate ifs, not if/else. A value below min is raised to min and then also
            // checked against max.
            SetConditionalStatement(new string[] { variableName, "<", min }, () => {
                Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new string[] { variableName, min, variableType }, _indentation));
            });
            SetConditionalStatement(new string[] { variableName, ">", max }, () => {
                Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new string[] { variableName, max, variableType }, _indentation));
            });
        }

        /// <summary>
        /// Begins the script, either by loading the script into memory or immediately calling it to be loaded and already executed.
        /// </summary>
        protected void BeginScript()
        {
            // BeginScript and FinishScript test the same condition, so LoadScript is always closed
            // by the NVM store-and-run sequence. Changing ForEditor or SaveToNVM between the two
            // calls breaks this pairing.
            if (ForEditor && SaveToNVM)
            {
                Builder.Add(new ScriptLine(MSCommands.LoadScript));
            }
            else
            {
                Builder.Add(new ScriptLine(MSCommands.BeginScript));
            }
        }

        /// <summary>
        /// Finishes the script, using the right commands to keep the script in memory (given it was memory-saving) and to run it (if memory-saving).
        /// </summary>
        protected void FinishScript()
        {
            if (ForEditor && SaveToNVM)
            {
                // The script is ended, stored in non-volatile memory and then started, in that
                // order.
                Builder.Add(new ScriptLine(MSCommands.EndScript));
                Builder.Add(new ScriptLine(MSCommands.LoadScriptToNVM));
                Builder.Add(new ScriptLine(MSCommands.RunScript));
            }
            else
            {
                Builder.Add(new ScriptLine(MSCommands.EndScript));
            }
        }

        /// <summary>
        /// Get the method script in MethodSCRIPT format for presentation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string strScript = string.Empty;
            // Custom lines print their own command text. All other lines are mapped through the
            // capabilities, so the same line renders per device.
            foreach (var scriptLine in Builder)
            {
                strScript += scriptLine.Indentation;

                if (scriptLine is CustomScriptLine customScriptLine)
                    strScript += customScriptLine.CustomCommand;
                else
                    strScript += Capabilities.MSScriptCommand(scriptLine.Command);

                if (!string.IsNullOrEmpty(scriptLine.Function))
                    strScript += " " + scriptLine.Function + "(";

                if (scriptLine.Args != null)
                {
                    foreach (string arg in scriptLine.Args)
                        strScript += " " + arg;
                }

                strScript += string.IsNullOrEmpty(scriptLine.Function) ? "\n" : ")\n";
            }

            return strScript;
        }

        /// <summary>
        /// Declares the variables to be used for measured data.
        /// </summary>
        /// <param name="variables">An array of variable names.</param>
        protected void DeclareVariables(IEnumerable<string> variables)
        {
            foreach (string variableName in variables)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, new string[] { variableName }, _indentation));
            }

            // The editor's sequential mux loop needs the pin index and Temp2Variable.
            // Temp2Variable is skipped if the caller already declares it.
            if (ForEditor && Method.MuxMethod == MuxMethod.Sequentially)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.PinVariable, _indentation));
                if (!variables.Contains(Parameters.Temp2Variable)) //not declared by default
                    Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.Temp2Variable, _indentation));
            }
        }

        /// <summary>
        /// Declares arrays to be used for data analysis.
        /// </summary>
        /// <param name="arrays">An array of names and sizes.</param>
        protected void DeclareArrays(IEnumerable<(string arrayName, int size)> arrays)
        {
            foreach (var (arrayName, size) in arrays)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareArray, new[] { arrayName, $"{size}f" }, _indentation));
            }

            //declare the array for the set-MUX index to simplify the set-channel selection with an arrayName[index] argument
            if (ForEditor && Method.MuxMethod == MuxMethod.Sequentially)
            {
                // The mux array reuses an existing parameter name: ExtraVariable4 for
                // AmperometricDetection and Multistep, ChargeVariable otherwise.
                Parameters.MuxChannelArray = (Method is AmperometricDetection || Method is Multistep) ? Parameters.ExtraVariable4 : Parameters.ChargeVariable;

                //Build the array with the enabled methodSET configurations
                _muxChannels = new List<int>();
                // Enabled flags are turned into 1-based channel numbers: index 0 becomes channel
                // 1. The declared array size equals the number of enabled channels, which is also
                // the loop bound in SetMuxForEachMethod.
                for (int i = 0; i < Method.UseMuxChannel.Length; i++)
                {
                    if (Method.UseMuxChannel[i])
                        _muxChannels.Add(i + 1);
                }

                //now declare the array with the size
                Builder.Add(new ScriptLine(MSCommands.DeclareArray, new[] { Parameters.MuxChannelArray, $"{ _muxChannels.Count}f" }, _indentation));
            }
        }

        /// <summary>
        /// Also defines the arrays to be used in Cyclic and Liner Sweep Voltammetry
        /// </summary>
        /// <param name="arrays"></param>
        /// <param name="nPoints"></param>
        protected void AddFastTechniqueExtraValueArrays(List<(string arrayName, int size)> arrays, int nPoints)
        {
            var supportedOptValues = Capabilities.GetSupportedExtraValues(this.Method);
            var optValue = Method.ExtraValueMsk & supportedOptValues;

            //Auxiliary input
            if ((optValue & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Capabilities.SupportsAuxiliary)
            {
                arrays.Add((Parameters.AuxiliaryVariable, nPoints));
            }
            //extra bipot current
            if (UsesBiPot)
            {
                arrays.Add((Parameters.BipotCurrentVarialble, nPoints));
            }

            //RE potential
            if ((optValue & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE)
            {
                arrays.Add((Parameters.REPotentialVariable, nPoints));
            }
            //CE potential
            if ((optValue & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential)
            {
                arrays.Add((Parameters.CEPotentialVariable, nPoints));
            }
            //WE current
            if ((optValue & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
            {
                arrays.Add((Parameters.WECurrentVariable, nPoints));
            }
            //SE2 potential on either WE or RE
            if ((optValue & ExtraValueMask.SE2vsXPotential) == ExtraValueMask.SE2vsXPotential)
            {
                arrays.Add((this.Method.SE2vsXChannel == SE2vsXChannels.SEvsSE2? Parameters.SEvsSE2PotentialVariable : Parameters.REvsSE2PotentialVariable, nPoints));
            }
        }

        /// <summary>
        /// Declares extra variables.
        /// </summary>
        protected virtual void DeclareExtraVariables()
        {
            if (IncludeVersusOCP)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.OCPPotentialVariable, _indentation));
                DeclareTechniqueSpecificVsOCPVariables();
            }

            //Auxiliary input
            if ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Capabilities.SupportsAuxiliary)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.AuxiliaryVariable, _indentation));
            }
            //extra bipot current
            if (UsesBiPot)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.BipotCurrentVarialble, _indentation));
            }
            //CE potential
            if ((Method.ExtraValueMsk & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.CEPotentialVariable, _indentation));
            }
            //RE potential
            if ((Method.ExtraValueMsk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.REPotentialVariable, _indentation));
            }
            //WE current
            if ((Method.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.WECurrentVariable, _indentation));
            }
            //SE2 potential on either WE or RE
            if ((Method.ExtraValueMsk & ExtraValueMask.SE2vsXPotential) == ExtraValueMask.SE2vsXPotential)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, this.Method.SE2vsXChannel == SE2vsXChannels.SEvsSE2? Parameters.SEvsSE2PotentialVariable : Parameters.REvsSE2PotentialVariable, _indentation));
            }
            //TIME variable, when not using time data from the firmware
            if (AddTimeData)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.TimeVariable, _indentation)); 
            }
        }

        /// <summary>
        /// Function that can be overriden by any technique to declare any variable used in the versus-OCP routine, inserted specifically after potential and current variables.
        /// </summary>
        protected virtual void DeclareTechniqueSpecificVsOCPVariables()
        {
            {
                for (int i = 0; i < Method.nOCPparameters; i++)
                {
                    if (Method.OCPUseIndexedPar(i))
                        Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.VsOCPVariables[i], _indentation));
                }
            }

        }

        private void SetupBiPot()
        {
            // The bipot mode enum is written plus one.
            Builder.Add(new ScriptLine(MSCommands.SetBiPotMode, (int)Method.BipotModePS + 1, _indentation));


            // Bipot autoranging is used when supported; otherwise the fixed BiPotCR range is
            // written.
            if (Capabilities.SupportsBipotAutoranging)
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.BipotRanging.MinimumCurrentRange, Method.BipotRanging.MaximumCurrentRange, Method.BipotRanging.StartCurrentRange, Capabilities, _indentation, PckIDs.CURRENT_BIPOT));
            else
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.BiPotCR, Capabilities, _indentation, PckIDs.CURRENT_BIPOT));

            Builder.Add(new ScriptLine(MSCommands.SetBipotPotential, ConvertValue(Method.BiPotPotential), _indentation));
        }

        private void SelectChannel(PotentionstatChannels channel)
        {
            //Only when not using bipot: select measurement channel
            if (!UsesBiPot && Enum<PotentionstatChannels>.GetFlagCount(Capabilities.SupportedPotentiostatChannels) > 1)
            {
                //turn off the other channel, needs to be sent to set ranges on the correct channel
                Builder.Add(new ScriptLine(MSCommands.SetPGStatChannel, Capabilities.GetChannelIndex(channel == PotentionstatChannels.Ch1 ? PotentionstatChannels.Ch2 : PotentionstatChannels.Ch3), _indentation));
                Builder.Add(new ScriptLine(MSCommands.SetPGStatMode, 0, _indentation));
            }

            Builder.Add(new ScriptLine(MSCommands.SetPGStatChannel, Capabilities.GetChannelIndex(channel), _indentation));
        }

        /// <summary>
        /// Set the PGSTAT mode for all subsequent commands.
        /// </summary>
        protected virtual void SetPGStatMode(PGStatModes mode)
        {
            // The mode number is the bit position of the flag: OCP 2 gives 1, LowSpeed 4 gives 2,
            // HighSpeed 8 gives 3, Combined 16 gives 4, GalvanoStatic 64 gives 6. DACOff (0) is
            // written as 0 because the log of 0 is undefined.
            Builder.Add(new ScriptLine(MSCommands.SetPGStatMode, mode == 0 ? 0 : (int)(Math.Log((int)mode) / Math.Log(2)), _indentation));
        }

        /// <summary>
        /// Set the allowed range.
        /// </summary>
        protected void SetRangeMinMax(Method method)
        {
            if (Method.OverridePotentialRange)
            {
                Builder.Add(new ScriptLine(MSCommands.SetRangeMinMax, new[] { GetPckChar(PckIDs.POTENTIAL_WE_RE), ConvertValue(method.OverridePotentialRangeMin), ConvertValue(method.OverridePotentialRangeMax) }, _indentation));
            }
            else
            {
                // The expected range is computed relative to OCP only for a non-editor versus-OCP
                // script.
                method.GetExpectedPotentialRange(Capabilities, out float potMin, out float potMax, !this.ForEditor && this.IsVersusOCP);
                //auto-fit minimum required potential range
                Builder.Add(new ScriptLine(MSCommands.SetRangeMinMax, new[] { GetPckChar(PckIDs.POTENTIAL_WE_RE), ConvertValue(potMin), ConvertValue(potMax) }, _indentation));
            }
        }

        /// <summary>
        /// Apply a potential applying interval.
        /// </summary>
        /// <param name="time">The time of the interval in seconds.</param>
        /// <param name="potential">The applying potential in Volt.</param>
        /// <param name="vsOCPvar">The applying potential in Volt, optionally passed as a variable</param>
        protected void ApplyPotential(float time, float potential, MeasurementLoopStages currentMeasurementLoopStage, bool applyLimits = true, string vsOCPvar = "", bool includeExtraValueArgs = true)
        {
            // A non-empty vsOCPvar replaces the potential with a variable name, so the value is
            // computed on the device from the measured OCP.
            var tpotential = string.IsNullOrEmpty(vsOCPvar) ? ConvertValue(potential) : vsOCPvar;
            var args = new List<string>() { Parameters.PotentialVariable, Parameters.CurrentVariable, tpotential, ConvertValue(DefaultIntervalTime), ConvertValue(time) };
            var variables = new List<string>();

            if (includeExtraValueArgs)
                AppendOptionalExtraValueArgs(args, ref variables, currentMeasurementLoopStage);

            if (SendDataDuringPretreatment)
                InitTimeDataVariable(currentMeasurementLoopStage);

            // Alternating mux replaces the current variable with the channel array and appends "="
            // and the highest selected channel.
            if (Method.MuxMethod == MuxMethod.Alternatingly)
            {
                args[1] = Parameters.MuxChannelArray;
                args.Add("=");
                args.Add($"{this.Method.MaxMuxChannelSelected}");
                Builder.Add(new ScriptLine(MSCommands.ChronoAmperometryAlternatingMux, args, _indentation));
            }
            else
            {
                Builder.Add(new ScriptLine(MSCommands.ChronoAmperometry, args, _indentation));
            }

            _indentation++;
            if (SendDataDuringPretreatment)
            {
                var variables2 = new List<string>() { Parameters.PotentialVariable, Parameters.CurrentVariable };
                InsertTimeVariable(variables2, currentMeasurementLoopStage);
                if (includeExtraValueArgs)
                    variables2.AddRange(variables);
                if (this.Method.MuxMethod != MuxMethod.Alternatingly)
                    SendPacket(variables2);
                else
                    SendAlternatingMuxCAPacket();
                // Time advances by the fixed 0.2 s pretreatment interval, after the packet is
                // sent.
                UpdateTimeDataVariable(currentMeasurementLoopStage, DefaultIntervalTime);
            }

            if (applyLimits)
            {
                SetLimits(false);
            }

            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndLoop, _indentation));
        }

        /// <summary>
        /// Apply a current applying interval.
        /// </summary>
        /// <param name="time">The time of the interval in seconds.</param>
        /// <param name="current"></param>
        protected void ApplyCurrent(int time, float current, MeasurementLoopStages currentMeasurementLoopStage, CurrentRanges appliedCurrentRange = CurrentRanges.cr1uA)
        {
            CurrentRange _appliedCurrentRange = new CurrentRange(appliedCurrentRange);
            // The current is given in µA and scaled through the applied range.
            var args = new[] { Parameters.PotentialVariable, Parameters.CurrentVariable, ConvertValue(current, _appliedCurrentRange), ConvertValue(DefaultIntervalTime), ConvertValue(time) };

            if (SendDataDuringPretreatment)
                InitTimeDataVariable(currentMeasurementLoopStage);

            Builder.Add(new ScriptLine(MSCommands.ChronoPotentiometry, args, _indentation));

            _indentation++;
            if (SendDataDuringPretreatment)
            {
                var variables = new List<string>() { Parameters.PotentialVariable, Parameters.CurrentVariable };
                InsertTimeVariable(variables, currentMeasurementLoopStage);
                SendPacket(variables);
                UpdateTimeDataVariable(currentMeasurementLoopStage, DefaultIntervalTime);
            }

            SetLimits(false);

            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndLoop, _indentation));
        }

        /// <summary>
        /// Send the specified variables.
        /// </summary>
        /// <param name="variables"></param>
        protected virtual void SendPacket(IEnumerable<string> variables)
        {
            // Nothing is written for an empty list, so no header and trailer without data is sent.
            if (variables.Count() == 0)
                return;

            Builder.Add(new ScriptLine(MSCommands.SendPacketHeader, this._indentation));

            this._indentation++;
            foreach (var var in variables)
                Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, var, this._indentation));

            this._indentation--;
            Builder.Add(new ScriptLine(MSCommands.SendPacketTrailer, this._indentation));
        }

        /// <summary>
        /// Script the send packet needed for alternating multiplexer in CA and CP (time based, non potential based techniques).
        /// </summary>
        protected void SendAlternatingMuxCAPacket()
        {
            Builder.Add(new ScriptLine(MSCommands.SendPacketHeader, this._indentation));
            this._indentation++;

            if (AddTimeData)
            {
                Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, Parameters.TimeVariable, this._indentation));
            }
            Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, Parameters.PotentialVariable, this._indentation));
            // Per-channel currents are sent in a loop over MaxMuxChannelSelected entries, indexed
            // by IndexVariable, after time and potential.
            SetGenericLoop(() => { Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, this.Parameters.MuxChannelArray + "(" + this.Parameters.IndexVariable + ")", this._indentation)); }, (int)this.Method.MaxMuxChannelSelected, false);

            this._indentation--;
            Builder.Add(new ScriptLine(MSCommands.SendPacketTrailer, this._indentation));
        }
        #endregion


        #region shared methods

        /// <summary>
        /// Adds a line that stores a value for a channel in a variable.
        /// </summary>
        /// <param name="jnpPck">PckID corresponding to measured parameter, ie POTENTIAL</param>
        /// <param name="variable">Name for variable value</param>
        /// <param name="value">value in Volt (pot) or Ampere (cur) </param>
        internal void AddChannelValueLine(PckIDs jnpPck, string variable, float value)
        {
            Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new string[] { variable, ConvertValue(value), GetPckChar(jnpPck) }, this._indentation));
        }

        /// <summary>
        /// Writes the pretreatment: conditioning and deposition.
        /// </summary>
        /// <param name="resetERanging">Whether to reset the ranges after the pretreatment.</param>
        protected virtual void SetPretreatment(bool resetERanging = true)
        {
            if (Method.UseStirrer)
                SetStirrer(true);

            // The cell switches on at the conditioning potential when there is one, else at the
            // deposition potential.
            float potential = Method.ConditioningTime > 0 ? Method.ConditioningPotential : Method.DepositionTime > 0 ? Method.DepositionPotential : float.NaN;
            SetCell(true, potential);

            // Conditioning always runs before deposition. Extra values are left out only for an
            // editor versus-OCP script.
            if (Method.ConditioningTime > 0)
                ApplyPotential(Method.ConditioningTime, Method.ConditioningPotential, MeasurementLoopStages.Pretreatment, false, string.Empty, !ForEditor || !IsVersusOCP);

            if (Method.DepositionTime > 0)
                ApplyPotential(Method.DepositionTime, Method.DepositionPotential, MeasurementLoopStages.Pretreatment, false, string.Empty, !ForEditor || !IsVersusOCP);

            if (resetERanging && (Method.ConditioningTime > 0 || Method.DepositionTime > 0))
            {
                // After pretreatment the RE potential range is reset to the largest supported
                // range, but only when RE is measured, supported and not versus OCP.
                if ((Method.ExtraValueMsk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE
                    && (Capabilities.GetSupportedExtraValues(this.Method) & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE
                    && !IsVersusOCP)
                {
                    var maxRange = Capabilities.SupportedPotentialRanges.Max();
                    Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(maxRange, maxRange, maxRange, Capabilities, _indentation, PckIDs.POTENTIAL_WE_RE));
                }

                if (Method.Ranging.Autoranging)
                    Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.Ranging, Capabilities, _indentation, PckIDs.CURRENT));
            }
        }

        /// <summary>
        /// Turns the stirrer on or off.
        /// </summary>
        protected void SetStirrer(bool enable)
        {
            // For MUX8R2 the switch box flag is set only while its configuration line is written,
            // then restored, so the method's setting is unchanged afterwards.
            if (Capabilities.MuxModel == MuxModel.MUX8R2)
            {
                bool switchBoxOn = Method.MuxSett.SwitchBoxOn;
                Method.MuxSett.SwitchBoxOn = enable;
                SetSwitchBox();
                Method.MuxSett.SwitchBoxOn = switchBoxOn;
            }
            else
            {
                Builder.Add(new ScriptLine(MSCommands.ConfigGPIO, new[] { string.Format("0x{0:x}", 3u), "1" }, _indentation));
                // Both GPIO lines are set to output; on writes 0x1 and off writes 0x2.
                Builder.Add(new ScriptLine(MSCommands.SetGPIO, string.Format("0x{0:x}", enable ? 1u : 2u), _indentation));
            }
        }

        /// <summary>
        /// Measures the open circuit potential and sets the versus-OCP variables.
        /// </summary>
        private void MeasureOCP()
        {
            // OCP is measured in the largest supported current range with full potential
            // autoranging, then the method's ranges are restored.
            SetInputRange(
                new FixedCurrentRange(Capabilities.SupportedRanges.Max(), null),
                new AutoRangingPotential(Capabilities.SupportedPotentialRanges.Min(), Capabilities.SupportedPotentialRanges.Max(), Capabilities.SupportedPotentialRanges.Max(), Capabilities.SupportedPotentialRanges),
                false, true);

            var args = new[] { Parameters.OCPPotentialVariable, ConvertValue(DefaultIntervalTime), ConvertValue(Method.OCPMaxOCPTime) };

            if (SendDataDuringPretreatment)
                InitTimeDataVariable(MeasurementLoopStages.VersusOCP);

            Builder.Add(new ScriptLine(MSCommands.OpenCircuitPotentiometry, args, _indentation));

            _indentation++;
            if (SendDataDuringPretreatment)
            {
                var variables = new List<string>() { Parameters.OCPPotentialVariable };
                InsertTimeVariable(variables, MeasurementLoopStages.VersusOCP);
                SendPacket(variables);
                UpdateTimeDataVariable(MeasurementLoopStages.VersusOCP, DefaultIntervalTime);
            }
            _indentation--;
            Builder.Add(new ScriptLine(MSCommands.EndLoop, _indentation));

            SetInputRange(Method.Ranging, Method.RangingPotential, false, false);
            // This comes after the OCP loop, so OCPPotentialVariable holds the last measured OCP.
            SetVsOCPVariableValues(VsOCPValues);
        }

        /// <summary>
        /// Informs the host that a versus-OCP measurement is performed.
        /// </summary>
        private void SendVersusOCPString()
        {
            if (IsVersusOCP && !ForEditor)
            {
                // The host is told before any data that the measurement is versus OCP. The editor
                // script does not send this.
                Builder.Add(new ScriptLine(MSCommands.SendString, new string[] { "vsOCP" }, _indentation));
            }
        }

        /// <summary>
        /// Gets the values of the versus-OCP variables.
        /// </summary>
        protected virtual float[] VsOCPValues => new float[0];

        /// <summary>
        /// Sets the used versus-OCP variables to their value relative to the measured OCP.
        /// </summary>
        protected void SetVsOCPVariableValues(float[] vsOCPVariableValues)
        {
            for (int i = 0; i < vsOCPVariableValues.Length; i++)
            {
                // Index i must match both the declaration order in
                // DeclareTechniqueSpecificVsOCPVariables and the order of VsOCPValues. Declared
                // entries beyond the array length stay unset.
                if (Method.OCPUseIndexedPar(i))
                    SetVsOCPVariable(Parameters.VsOCPVariables[i], vsOCPVariableValues[i]);
            }
        }

        /// <summary>
        /// Sets a versus-OCP variable to the given value plus the measured OCP.
        /// </summary>
        protected void SetVsOCPVariable(string vsOCPVariable, float value)
        {
            // The variable becomes value plus OCP. Example: 0.2 V with a measured OCP of 0.35 V
            // gives 0.55 V.
            Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new string[] { vsOCPVariable, ConvertValue(value), GetPckChar(PckIDs.POTENTIAL_WE_RE) }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.AddVariable, new string[] { vsOCPVariable, Parameters.OCPPotentialVariable }, _indentation));
        }
        #endregion

        /// <summary>
        /// Set the bandwidth for the start of the script.
        /// </summary>
        protected virtual void SetBandwidth()
        {
            // The start bandwidth is the pre-measurement one only when there are pre-measurement
            // steps and the method bandwidth is more than ten times smaller. Example: 10 Hz
            // against a pre-measurement bandwidth of 1000 Hz.
            this.SetBandwidth(this.HasPremeasurement && this.IsPremeasurementBandwidthFactor10Larger ? this.PremeasurementBandwidth : this.Method.Bandwidth);
        }

        /// <summary>
        /// Set the bandwidth. The method's bandwidth is used instead when it is overridden.
        /// </summary>
        protected void SetBandwidth(float bandwidth)
        {
            // An overridden method bandwidth always wins over the requested value.
            bandwidth = this.Method != null && this.Method.OverrideBandwidth ? this.Method.Bandwidth : bandwidth;
            string[] args = new[] { ConvertValue(bandwidth) };
            Builder.Add(new ScriptLine(MSCommands.SetMaxBandwidth, args, _indentation));
        }

        /// <summary>
        /// Converts a current value in µA to an integer value with reference to a specified current range.
        /// </summary>
        /// <param name="cr">The current value in µA.</param>
        /// <param name="acr">The max current range for the appliance</param>
        /// <returns>A current-range applied integer value for MethodSCRIPT.</returns>
        public static string ConvertValue(float cr, CurrentRange acr)
        {
            // cr is in µA; after scaling by the range factor, 1E-6 turns it into amperes.
            return ConvertValue(cr * acr.Factor * 1E-6f);
        }

        /// <summary>
        /// Converts a value to a format that can be used in MethodSCRIPT.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representation of the value.</returns>
        public static string ConvertValue(double value, int valueMagnitudeSI = 0)
        {
            // Zero returns "0" at once; the branches below never see it.
            if (value == 0)
                return "0";

            string valueConverted;
            // The shortest invariant form: plain digits, an exponent only for very small or large values.
            string value_strRep = value.ToString(CultureInfo.InvariantCulture);
            int preDotDegitsCount = value_strRep.Split('.')[0].Length;
            if (preDotDegitsCount > 7)
            {
                const int j21degit = 3;

                //fix rounding issues with conversion to 6 decimals in combination with decimal to prefix system conversion
                double rValue = Math.Round(value / Math.Pow(10, j21degit));
                int valueMagnitudeSINext = valueMagnitudeSI + j21degit;
                valueConverted = MethodScript.ConvertValue(rValue, valueMagnitudeSINext);
            }
            else if (value_strRep.Contains('E'))
            {
                int exponentOfValueAbs = int.Parse(value_strRep.Split('E')[1]);
                int sign = exponentOfValueAbs > 0 ? 1 : -1;
                int convToSignedExponent = -sign * GetMagnitudeExponent(-sign * (Math.Abs(exponentOfValueAbs) - 15));

                var cvalue = sign == +1 ? value / Math.Pow(10, Math.Abs(convToSignedExponent)) : value * Math.Pow(10, Math.Abs(convToSignedExponent));
                var cvalueMagnitudeSI = valueMagnitudeSI + convToSignedExponent;

                valueConverted = MethodScript.ConvertValue(cvalue, cvalueMagnitudeSI);
            }
            else if (value_strRep.Contains('.')) // e.g. 16.78769 
            {
                int fracDecimals = value_strRep.Split('.')[1].Length;
                int nVariables = GetMagnitudeExponent(Math.Max(-fracDecimals, -18));
                var cvalue = value * Math.Pow(10, Math.Abs(nVariables));
                int cvalueMagnitudeSI = valueMagnitudeSI + nVariables;
                valueConverted = MethodScript.ConvertValue(cvalue, cvalueMagnitudeSI);
            }
            else if (value % 1000 == 0)
            {
                valueConverted = MethodScript.ConvertValue(value / 1000d, 3 + valueMagnitudeSI);
            }
            else
            {
                valueConverted = value_strRep + GetMagnitudePrefix(valueMagnitudeSI);
            }

            return valueConverted;
        }

        /// <summary>
        /// Converts a value in the MethodSCRIPT format to a double.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The value as a double.</returns>
        public static double ConvertValue(string value)
        {
            var exponentAndValue = ParseMagnitudeValue(value);
            var convertedValue = exponentAndValue.value * Math.Pow(10, exponentAndValue.exponent);
            return convertedValue;
        }

        /// <summary>
        /// Converts a double to MethodSCRIPT format and back, in other words, returns only the portion of precision supported by MethodSCRIPT.
        /// </summary>
        /// <param name="value">The value to clamp in MethodSCRIPT precision.</param>
        /// <returns>An MethodSCRIPT precision representation of a setting.</returns>
        public static double ConvertToMethodSCRIPTPrecision(double value)
        {
            // The value is converted to prefix notation and back, so what comes back is only the
            // precision that notation keeps.
            var convertedValue = ConvertValue(ConvertValue(value));
            return convertedValue;
        }

        /// <summary>
        /// Converts the value magnitude exp to a character.
        /// </summary>
        /// <param name="exponent">The exponent power</param>
        /// <returns>The character corresponding to the exponent.</returns>
        private static string GetMagnitudePrefix(int exponent)
        {
            switch (exponent)
            {
                case 18:
                    return "E";
                case 15:
                    return "P";
                case 12:
                    return "T";
                case 9:
                    return "G";
                case 6:
                    return "M";
                case 3:
                    return "K";
                case 0:
                    return "";
                case -3:
                    return "m";
                case -6:
                    return "u";
                case -9:
                    return "n";
                case -12:
                    return "e";
                case -15:
                    return "p";
                case -18:
                    return "a";
                default:
                    // Only multiples of 3 from -18 to 18 have a prefix; any other exponent throws
                    // ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts a value to MethodSCRIPT value magnitude exponent integer.
        /// </summary>
        /// <param name="a">value to determine MethodSCRIPT value magnitude exponent for</param>
        /// <returns>The value magnitude exponent (power of 10).</returns>
        private static int GetMagnitudeExponent(double a)
        {
            // This rounds down to a multiple of 3: 7 gives 6, -1 gives -3 and -4 gives -6. 21 and
            // above, or below -18, throws.
            if (a >= 21)
                throw new ArgumentOutOfRangeException();
            if (a >= 18)
                return 18;
            if (a >= 15)
                return 15;
            if (a >= 12)
                return 12;
            if (a >= 9)
                return 9;
            if (a >= 6)
                return 6;
            if (a >= 3)
                return 3;
            if (a >= 0)
                return 0;
            if (a >= -3)
                return -3;
            if (a >= -6)
                return -6;
            if (a >= -9)
                return -9;
            if (a >= -12)
                return -12;
            if (a >= -15)
                return -15;
            if (a >= -18)
                return -18;

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Splits a value in MethodSCRIPT format into its exponent and integer value.
        /// </summary>
        /// <param name="a">The value to convert in MethodSCRIPT format (string).</param>
        /// <returns>The exponent (power of 10) and the integer value.</returns>
        private static (int exponent, int value) ParseMagnitudeValue(string a)
        {
            // Suffixes are case-sensitive: "M" is 10^6 and "m" is 10^-3, and here "e" is 10^-12
            // and "p" is 10^-15. Example: "1500u" gives (-6, 1500), which ConvertValue(string)
            // turns into 0.0015.
            if (a.EndsWith("E")) return (18, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("P")) return (15, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("T")) return (12, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("G")) return (9, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("M")) return (6, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("K")) return (3, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("m")) return (-3, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("u")) return (-6, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("n")) return (-9, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("e")) return (-12, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("p")) return (-15, int.Parse(a.Substring(0, a.Length - 1)));
            if (a.EndsWith("a")) return (-18, int.Parse(a.Substring(0, a.Length - 1)));

            // A value without suffix is parsed as a plain integer. int.Parse throws on a fraction
            // or on a number outside the int range.
            return (0, int.Parse(a));
        }

        /// <summary>
        /// This will not produce useful results. MethodScript needs to be rebuild from method.
        /// </summary>
        public override void OverrideFileName(string fileName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used. Always returns <see cref="string.Empty"/>.
        /// </summary>
        public override String DeviceFileName { get { return String.Empty; } }

        /// <summary>
        /// Not used. Will always throw a <see cref="NotImplementedException"/>.
        /// </summary>
        public override ushort checksum()
        {
            throw new NotImplementedException();
        }

        public override bool SendDataDuringMeasurement => true;

        /// <summary>
        /// Define the action to take when the EndOnFinished condition is met.
        /// </summary>
        public enum LimitAction
        {
            /// <summary>
            /// Stops the measurement. End-of-method will be send.
            /// </summary>
            Break,
            /// <summary>
            /// Aborts the measurement. End-of-method will NOT be send.
            /// </summary>
            Abort,
            /// <summary>
            /// Reverses the scan direction.
            /// </summary>
            Reverse
        }
    }

}
