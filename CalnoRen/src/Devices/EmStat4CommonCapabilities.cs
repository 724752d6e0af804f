/*
 * Fixes the limits, analog converters, channel numbers and feature flags that the shared
 * capabilities base reads for this instrument family. Most values are constants. A few start from
 * defaults and are replaced through internal setters: the auxiliary limit, the supported commands
 * and methods, the digital line masks and the cell types. The constructor builds one extra-value
 * mask per known method id and attaches EIS settings, so both are in place before any property is
 * read. The converter objects and masks are created once per instance, and every read returns the
 * same objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalnoRen.Comm;

namespace CalnoRen.Devices
{
    /// <summary>
    /// What the EmStat4 MethodSCRIPT instruments (LR, HR, bootloader) share. The device classes
    /// set their potential window, DACs, current ranges and device type.
    /// </summary>
    public class EmStat4CommonCapabilities : MethodScriptDeviceCapabilities, INonVolatileMemoryMETHODScriptCapabilities
    {
        private float maxVAux = 4f;
        private string supportedCommands = string.Empty;
        private string supportedRemoteCommands = string.Empty;
        /// <summary>
        /// Default method ids. SetSupportedMethods swaps in a whole new array, and SupportedMethods
        /// returns the stored array itself, not a copy.
        /// </summary>
        private int[] supportedMethods = { 0, 1, 2, 3, 5, 7, 8, 9, 10, 11, 12, 13, 14, 15, 17, 18, 19 };
        /// <summary>
        /// Both line masks default to 0x0F, the lowest four lines set, and the internal setters
        /// replace them whole.
        /// </summary>
        private uint digitalOutputLineMask = 0x0F;
        private uint digitalInputLineMask = 0x0F;
        private readonly Dictionary<string, ExtraValueMask> extraValueMasks;
        /// <summary>
        /// Each converter is built once here, and the DAC and ADC properties below return these
        /// same instances, so all readers share them.
        /// </summary>
        private readonly AnalogComponent dacPotential = new AnalogComponent(16, 12.024097f, -6f, 1f, true);
        private readonly AnalogComponent adcPotential = new AnalogComponent(18, 20.48f, -10.24f, 1, true);
        private readonly AnalogComponent dacCurrent = new AnalogComponent(16, 6.5585985f, -3f, 1f, true);
        private readonly AnalogComponent adcCurrent = new AnalogComponent(18, 12.5f, -6.25f, 1, true);
        private readonly AnalogComponent dacAuxiliary = new AnalogComponent(16, 10f, 0f, 1, true);
        private readonly AnalogComponent adcAuxiliary = new AnalogComponent(18, 20.48f, -10.24f, 1, true);
        private readonly AnalogComponent dacBiPot = new AnalogComponent(16, 5f, -2.5f, 1, true);
        private readonly AnalogComponent adcBiPot = new AnalogComponent(18, 12.5f, -6.25f, 1, true);

        public EmStat4CommonCapabilities()
        {
            // Every method id of every technique gets the same mask of extra WE current, extra RE
            // potential, aux input and CE potential. Distinct is needed because ToDictionary
            // throws ArgumentException on a duplicate key, which an id listed under two techniques
            // would produce.
            extraValueMasks = Method.MethodIdsByTechniqueId.Values.SelectMany(ids => ids).Distinct()
                .ToDictionary(id => id, id => ExtraValueMask.CurrentExtraWE | ExtraValueMask.PotentialExtraRE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential);
            // Attached in the constructor so the EIS limits exist as soon as the object does.
            EISsettings = new EISSettingsPS4();
        }

        public override float MinFirmwareVersionRequired => 1.3f;
        public override DateTime MinFirmwareDateRequired => new DateTime(2023, 1, 1);
        public override float MaxVAux => maxVAux;
        /// <summary>
        /// Replaces the default of 4 held in maxVAux, which MaxVAux then reports.
        /// </summary>
        internal override void SetMaxVAux(float a) => maxVAux = a;
        public override float MinPotential => -3f;
        public override float MaxPotential => 3f;
        public override float MinCurrent => -0.03f;
        public override float MaxCurrent => 0.03f;
        public override float MinADIntervalTime => 0.0001f;
        public override float MinOfflineIntervalTime => 0.0001f;
        public override float MinOnlineIntervalTime => 0.0002f;
        public override float MaxSamlingRateAutoRanging => 1000f;
        public override bool SupportsBipotSoftwareMode => true;
        public override bool SupportsBiPotInIdleStatusPackage => true;
        public override float MinPotentialBipot => -3f;
        public override float MaxPotentialBipot => 3f;
        public override float MaxEISFrequency => 200000f;
        public override enumDeviceType DeviceType => enumDeviceType.EmStat4LR;
        public override int ChannelCurrent => 0;
        public override int ChannelPotential => 1;
        public override int ChannelWE2 => 2;
        public override int ChannelAUX => 3;
        public override int ChannelCE => 4;
        /// <summary>Multiplexers the instrument drives; set from the connected hardware.</summary>
        public MuxModel[] MuxModels { get; set; } = { MuxModel.MUX8R2 };
        /// <summary>
        /// Returns whatever array MuxModels holds at the time of the call, so assigning MuxModels
        /// later changes what this reports.
        /// </summary>
        public override IReadOnlyList<MuxModel> SupportedMuxModels => MuxModels;

        /// <summary>Model of the instrument as its serial number tells it.</summary>
        public DeviceSerialV3.DeviceTypeSerialV3 SerialDeviceType { get; set; }

        /// <summary>Sampling period (µs) of the potential monitor, as reported by the instrument.</summary>
        public float PotentialMonitorSamplingPeriod_us { get; set; }
        public override int MaxNPoints => 20000000;
        /// <summary>
        /// Only potentiostatic and galvanostatic modes, and a new array is built on each read.
        /// </summary>
        public override EnumMode[] SupportedModes => new[] { EnumMode.Potentiostatic, EnumMode.Galvanostatic };
        public override string SupportedCommands => supportedCommands;
        /// <summary>
        /// A null command list is stored as an empty string, so SupportedCommands stays non-null
        /// through this setter.
        /// </summary>
        internal override void SetSupportedCommands(string a) => supportedCommands = a ?? string.Empty;
        /// <summary>
        /// Unlike SupportedCommands, this value is stored exactly as given.
        /// </summary>
        public override string SupportedRemoteCommands { get => supportedRemoteCommands; set => supportedRemoteCommands = value; }
        public override bool SupportsStorage => true;
        public override bool SupportsAuxiliaryControl => true;
        public override bool SupportsAdvancedTriggering => true;
        public override bool SupportsAdvancedTriggeringOnDelay => true;
        public override bool SupportsDisplayMethodName => false;
        public override bool SupportsImpedimetricMeasurementStartSpecificRange => true;
        public override bool SupportsImpedimetricACEquilibration => true;
        public override int[] SupportedMethods => supportedMethods;
        internal override void SetSupportedMethods(int[] a) => supportedMethods = a;
        /// <summary>
        /// Hands out the dictionary built in the constructor, the same object on every call.
        /// </summary>
        internal override Dictionary<string, ExtraValueMask> GetExtraValueMasks() => extraValueMasks;
        /// <summary>
        /// No frequency limit applies: sending during a measurement is allowed for any value of f.
        /// </summary>
        public override bool CanSendDuringMeasurement(float f) => true;
        public override bool SupportsMultipleExtraValues => true;
        public override float MaxFrequencyACV => 2000f;
        public override AnalogComponent DACPotential => dacPotential;
        public override AnalogComponent ADCPotential => adcPotential;
        public override AnalogComponent DACCurrent => dacCurrent;
        public override AnalogComponent ADCCurrent => adcCurrent;
        public override AnalogComponent DACAuxiliary => dacAuxiliary;
        public override AnalogComponent ADCAuxiliary => adcAuxiliary;
        public override AnalogComponent DACBiPot => dacBiPot;
        public override AnalogComponent ADCBiPot => adcBiPot;
        public override uint DefaultBaudRate => 921600;

        /// <summary>Ranges keyed by their CR byte.</summary>
        internal override Dictionary<int, CurrentRange> GetAvailableCurrentRanges() => SupportedRanges.ToDictionary(r => (int)r.CRbyte);
        internal override void SetDigitalOutputLineMask(uint a) => digitalOutputLineMask = a;
        internal override void SetDigitalInputLineMask(uint a) => digitalInputLineMask = a;
        public override uint SupportedDigitalOutputLineMask => digitalOutputLineMask;
        public override uint SupportedDigitalInputLineMask => digitalInputLineMask;
        /// <summary>
        /// Cell types are not stored in this class; the list goes straight to LoadCellTypes.
        /// </summary>
        internal override void SetCellTypes(string[] a) => LoadCellTypes(a);
        /// <summary>
        /// Only Ch1 maps to index 1 and every other channel gives 0. Every index other than 1 gives
        /// back Ch0, so the round trip holds only for Ch0 and Ch1.
        /// </summary>
        internal override int GetChannelIndex(PotentionstatChannels channel) => channel == PotentionstatChannels.Ch1 ? 1 : 0;
        internal override PotentionstatChannels GetChannelFromIndex(int c) => c == 1 ? PotentionstatChannels.Ch1 : PotentionstatChannels.Ch0;
        /// <summary>Full-scale current of a range in A.</summary>
        public override double RangeToInputRange(CurrentRange cr) => cr.Factor * 1e-6;
        /// <summary>Full-scale potential of a range in V.</summary>
        public override double RangeToInputRange(PotentialRange pr) => 3.0 * pr.Factor;
        public override bool EnhancedFSCapabilities => true;
        public override string MethodSCRIPTVersion => "1.5";
        public override bool SupportsEISTDD => true;
        public override bool SupportsMainsFrequencyNoiseReduction => true;
        public override bool SupportsExplicitVariableNames => true;
        public override bool SupportsBipotAutoranging => true;
        public override bool SupportsISStartingRange => true;
        public override bool SupportsISTrim => true;
        public override bool SupportsProgrammableTouchScreen => false;
        public override float MinimumOfflineEISIntervalTime => 0.02f;
        /// <summary>Shortest time (ms) to process the variables of one sample, and the ADC sample time (ms).</summary>
        public override (float min_time_ms, float sampletime_ms) MinSampleProcessingWindow(int nVars) => (0.1f * nVars, 0.1f);
        /// <summary>
        /// Twice the per-variable time of MinSampleProcessingWindow: 3 variables need 0.6 ms here,
        /// against 0.3 ms there.
        /// </summary>
        public override float MinSampleProcessingWindowInternalStorage(int nVars) => 0.2f * nVars;
    }

    /// <summary>Nexus MethodSCRIPT instruments (recognised by type in the script builders).</summary>
    public abstract class NexusCapabilities : MethodScriptDeviceCapabilities
    {
    }
}
