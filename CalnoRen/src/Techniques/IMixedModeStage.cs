/*
 * Declares what a mixed mode stage exposes: an index, stage type and write-only interval and point
 * settings, plus calls that adjust its start value and apply ranging.
 */
using System.Collections.Generic;
namespace CalnoRen.Techniques
{
    public interface IMixedModeStage
    {
        int Index { get; set; }
        float IntervalTime { set; }
        MixedMode.EnumMixedModeStageType StageType { get; }
        void AdjustControlledStartValue(float referenceValue);

        bool VsPrevEI { get; set; }
        bool AdjustNPoints { set; }
        /// <summary>
        /// The key is a string and the value a flag; neither is interpreted here.
        /// </summary>
        Dictionary<string, bool> VsEiPropertiesList { get; }
        void SetRanging(Ranging ranging);
        void SetRangingPotential(RangingPotential rangingPotential);

    }
}
