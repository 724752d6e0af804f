/*
 * Declares one event whose argument is a mixed mode stage type.
 */
using System;
namespace CalnoRen.Techniques
{
    public interface IMixedModeMeasurement
    {
        event EventHandler<MixedMode.EnumMixedModeStageType> StageStarting;
    }
}
