using Nexus.Enums;

namespace Nexus.UiModels
{
    /// <summary>
    /// Tooltip of an icon button; only a present tooltip is written and attached.
    /// </summary>
    public class TooltipDescription
    {
        public TooltipDescription(bool isPresent)
        {
            IsPresent = isPresent;
        }

        public bool IsPresent { get; set; }
        public string? Text { get; set; }
        public TooltipPosition Position { get; set; }
    }
}
