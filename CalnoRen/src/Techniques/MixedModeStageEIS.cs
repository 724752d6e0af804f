/*
 * Sets up the impedance stage of a mixed-mode run as a fixed-frequency time scan. One boolean
 * entry in _vsEiProperties decides whether AdjustControlledStartValue moves Potential by a
 * reference value. The first call captures the start values through MixedMode.GetPropertyValues,
 * and later calls reuse them. Serialization writes that flag and the start-trigger settings as
 * named values before the base output, and deserialization reads them back before the base parses
 * the same text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;


namespace CalnoRen.Techniques {
    public class MixedModeStageEIS : ImpedimetricMethod, IMixedModeStage {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, bool> _vsEiProperties;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<string, float> _controlledStartValues;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _index;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _adjustNPoints;

        public MixedModeStageEIS() {
            FreqType = Impedance.enumFrequencyType.Fixed;
            ScanType = Impedance.enumScanType.TimeScan;
            _vsEiProperties = new Dictionary<string, bool>();
            _vsEiProperties.Add(StringTable.Get(-932527982), false);
        }

        public int Index {
            get => _index;
            set => _index = value;
        }

        public MixedMode.EnumMixedModeStageType StageType =>
            MixedMode.EnumMixedModeStageType.Impedance;

        public void AdjustControlledStartValue(float referenceValue) {
            // For example, if the captured entry is 0.2, a reference of 0.1 gives 0.3, and a later
            // reference of 0.5 gives 0.7, not 0.8.
            bool flag = _controlledStartValues == null;
            if (flag) {
                MixedMode.GetPropertyValues(this, _vsEiProperties, ref _controlledStartValues);
            }

            bool flag2 = _vsEiProperties[StringTable.Get(-932527982)];
            if (flag2) {
                Potential = _controlledStartValues[StringTable.Get(-932527982)] + referenceValue;
            }
        }

        public bool AdjustNPoints {
            set => _adjustNPoints = value;
        }

        public override float RunTime {
            // With AdjustNPoints set, a base RunTime of 10 and an IntervalTime of 1 report 9, one
            // interval less; the setter stores the value unchanged.
            get => !_adjustNPoints ? base.RunTime : base.RunTime - base.IntervalTime;
            set => base.RunTime = value;
        }

        public Dictionary<string, bool> VsEiPropertiesList => _vsEiProperties;

        public override void SerializeTechniqueSpecific(TextWriter tw) {
            ValueTextHelper.WriteTagged(tw, StringTable.Get(-932448791));
            ValueTextHelper.WriteNamedBool(tw, StringTable.Get(-932448812), _vsEiProperties[StringTable.Get(-932527982)]);
            ValueTextHelper.WriteNamedBool(tw, StringTable.Get(-932554320), UseTriggerOnStart);
            ValueTextHelper.WriteNamedInt(tw, StringTable.Get(-932554358), TriggerValueOnStart);
            base.SerializeTechniqueSpecific(tw);
        }

        public override void DeSerializeTechniqueSpecific(string contents) {
            string text3;
            var text = string.Empty;
            var text2 = string.Empty;
            var stringReader = new StringReader(contents);
            while (stringReader.Peek() > -1) {
                var text4 = stringReader.ReadLine();
                ValueTextHelper.SplitKeyValue(text4, ref text, ref text2);
                var text5 = text;
                text3 = text5;
                // Lines with any other key are skipped here; the full text is still passed to the
                // base afterwards, which reads its own keys.
                if (!(text3 == StringTable.Get(-932448812))) {
                    if (text3 == StringTable.Get(-932554320)) {
                        UseTriggerOnStart = ValueTextHelper.ParseBool(text2);
                    } else if (text3 == StringTable.Get(-932554358)) {
                        TriggerValueOnStart = ValueTextHelper.ParseInt(text2);
                    }
                } else {
                    _vsEiProperties[StringTable.Get(-932527982)] = ValueTextHelper.ParseBool(text2);
                }
            }

            base.DeSerializeTechniqueSpecific(contents);
        }

        public void SetRanging(Ranging ranging) {
            // Only stores the object in an inherited field; nothing is checked here.
            _ranging = ranging;
        }

        public void SetRangingPotential(RangingPotential rangingPotential) {
            _rangingPotential = rangingPotential;
        }
    }
}
