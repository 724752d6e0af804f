/*
 * Holds the per-button settings that InsButton reads only for Icon buttons. Status picks the
 * status class or disables the button, Tooltip gives placement and text, and Badges sets the
 * counter bubble.
 */
using Nexus.Components;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using static Microsoft.AspNetCore.Components.Web.RenderMode;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Nexus.Enums;
using Nexus.UiModels;
namespace Nexus.Components
{
    public class IconButtonDescription : IButtonDescription
    {
        public TooltipDescription Tooltip { get; set; } = new TooltipDescription(false);
private readonly TooltipDescription _defaultTooltip = new (false);
        /// <summary>
        /// A null tooltip becomes a new TooltipDescription(false), so InsButton can read
        /// Tooltip.IsPresent without a null check. Badges defaults to zero, which renders no
        /// bubble.
        /// </summary>
        public IconButtonDescription(ButtonStatus status = ButtonStatus.Enabled, TooltipDescription? tooltip = null, int badges = 0)
        {
            tooltip ??= new TooltipDescription(false);
            Tooltip = tooltip;
            Status = status;
            Badges = badges;
        }
        public ButtonStatus Status { get; set; }
        public int Badges { get; set;}
    }
}
