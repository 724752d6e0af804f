/*
 * Names chart settings that match several fields of ChartsSettingsSaveState, numbered from zero.
 */
namespace Nexus.Core.Shared.ViewersSettings.GraphViewerSettins
{
    public enum GraphProperties
    {
        TimeUnit,

        MovingWindow,

        VisibleTime,

        Axis1From0,

        Axis2From0,

        LegendType,

        Title
    }
}
