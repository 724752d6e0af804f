/*
 * Renders a single button element whose CSS classes depend on ButtonType. On every parameter set
 * the type is mapped to the one description class it accepts, and a mismatching Description
 * throws. Icon buttons also take their status, tooltip and badge count from an
 * IconButtonDescription. After the first render, JavaScript "updateTooltips" is called for the
 * button's InternalId when a tooltip is present, and "removeTooltips" is called on Dispose. A
 * click raises OnClick with InternalId, so one handler can tell several buttons apart.
 */
using Nexus.Components;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using static Microsoft.AspNetCore.Components.Web.RenderMode;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using BlazorComponentUtilities;
using System.Threading.Tasks;
using Nexus.Enums;
using Nexus.Core.Shared;
using Nexus.Dtos;
namespace Nexus.Components
{
    public class InsButton : ComponentBase, IDisposable
    {
        [Inject] 
        public IJSRuntime JS { get; set; } = null!;
        /// <summary>
        /// Used as the element id, as the OnClick argument and as the only id sent to the tooltip
        /// JavaScript calls, so buttons with tooltips need distinct values.
        /// </summary>
        [Parameter] 
        public string InternalId { get; set; } = "";
        [Parameter] 
        public string Text { get; set; } = "";
        [Parameter, EditorRequired] 
        public ButtonType Type { get; set; } 
        [Parameter] 
        public IButtonDescription? Description { get; set; } = null;
        /// <summary>
        /// Splatted after id, class and style and before onclick, disabled and the data-bs
        /// attributes. Under Blazor's last-one-wins rule, the fixed attributes added later take
        /// precedence over captured ones with the same name.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)] 
        public Dictionary<string, object> UserAttributes { get; set; } = new Dictionary<string, object>();
        [Parameter] 
        public EventCallback<string> OnClick { get; set; }
        [Parameter] 
        public string? Class { get; set; } = null;
        [Parameter] 
        public string? Style { get; set; } = null;
        [Parameter] 
        public bool IsFullWidth { get; set; } = true;
        [Parameter] 
        public bool IsActive { get; set; } = false;
        /// <summary>
        /// When false, the button is disabled and gets the "disabled" class, whatever Status an
        /// icon description carries.
        /// </summary>
        [Parameter] 
        public bool Enabled { get; set; } = true;
        private Type? _btnDescriptionType { get; set; }
        protected override void OnParametersSet()
        {
            // Recomputed on each parameter set, so changing Type also changes which description
            // class is accepted. Any enum value not listed here throws.
            _btnDescriptionType = Type switch {
                ButtonType.Menu => typeof(MenuButtonDescription),
                ButtonType.Gray => typeof(GrayButtonDescription),
                ButtonType.DarkGray => typeof(DarkGrayButtonDescription),
                ButtonType.Green => typeof(GreenButtonDescription),
                ButtonType.Icon => typeof(IconButtonDescription),
                _ => throw new InvalidOperationException("Invalid button type"),
            };

            // A null Description is allowed for every type. Otherwise GetType is compared for
            // exact equality, so subclasses are rejected too. For example, Type Icon with a
            // GrayButtonDescription throws "ButtonDescription must be of type
            // IconButtonDescription for Icon".
            if (Description is not null)
            {
                var descriptionType = Description?.GetType();

                if (descriptionType != _btnDescriptionType)
                {
                    throw new InvalidOperationException($"ButtonDescription must be of type {_btnDescriptionType.Name} for {Type}");
                }
            }

            base.OnParametersSet();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only after the first render, when the button is in the DOM. A tooltip that
            // becomes present on a later render is therefore not passed to updateTooltips.
            if (firstRender && Type == ButtonType.Icon)
            {
                if ((Description as IconButtonDescription)?.Tooltip?.IsPresent == true)
                {
                    await JS.InvokeVoidAsync("updateTooltips", new TooltipsSettings
                    {
                        Ids = [InternalId]
                    });
                }
            }

            await base.OnAfterRenderAsync(firstRender);
        }
        /// <summary>
        /// Always holds the base classes plus the one block for the current Type. For example,
        /// Green with Enabled false and IsActive true gives "button rounded border-0 btn-green
        /// text-center px-3 py-1 disabled active".
        /// </summary>
        private string _classes => new CssBuilder()
                        .AddClass("button rounded border-0")

                        .AddClass("btn-menu text-start px-3 py-2", Type == ButtonType.Menu)
                        .AddClass("btn-dark-gray text-center px-3 py-1", Type == ButtonType.DarkGray)
                        .AddClass("btn-gray text-center px-3 py-1", Type == ButtonType.Gray)
                        .AddClass("btn-green text-center px-3 py-1", Type == ButtonType.Green)
                        .AddClass("btn-icon lh-1 w-auto p-1 m-2", Type == ButtonType.Icon)

                        .AddClass(Class, !string.IsNullOrWhiteSpace(Class))
                        .AddClass("disabled", Enabled == false)
                        .AddClass("active", IsActive == true)
                    .Build();
        private string _styles => new StyleBuilder()
                        .AddStyle("width", "100%", IsFullWidth)
                    .Build();
        /// <summary>
        /// The task returned by OnClick is not awaited here.
        /// </summary>
        private void WhenClicked() => OnClick.InvokeAsync(InternalId);
        /// <summary>
        /// Repeats the after-render check, so removeTooltips runs only for icon buttons whose
        /// tooltip is present at disposal. The call runs through Task.Run and its task is
        /// discarded, so Dispose returns at once and JavaScript failures are not reported back to
        /// it.
        /// </summary>
        public void Dispose()
        {
            if (Type == ButtonType.Icon && (Description as IconButtonDescription)?.Tooltip?.IsPresent == true)
            {
                _ = Task.Run(async () =>
                {
                    await JS.InvokeVoidAsync("removeTooltips", new TooltipsSettings
                    {
                        Ids = [InternalId]
                    });
                });
            }
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // These defaults apply to every non-icon variant, and to an icon button without an
            // IconButtonDescription.
            string statusClass = "";
            bool isDisabled = false;
            bool hasTooltip = false;
            string tooltipPlacement = "";
            string? tooltipText = "";
            int badges = 0;

            // Only icon buttons read the description. All other variants keep the defaults
            // declared above. An icon button without a description keeps them as well.
            if (Type == ButtonType.Icon && Description is IconButtonDescription)
            {
                var iconDescription = Description as IconButtonDescription;

                // Disabled sets only isDisabled and leaves statusClass empty. An enum value that
                // is not listed throws during rendering.
                switch (iconDescription!.Status)
                {
                    case ButtonStatus.Active:
                        statusClass = "btn-active";
                        break;
                    case ButtonStatus.Disabled:
                        isDisabled = true;
                        break;
                    case ButtonStatus.Enabled:
                        statusClass = "btn-enabled";
                        break;
                    default:
                        throw new InvalidOperationException("Invalid button status");
                }

                if (iconDescription.Tooltip.IsPresent)
                {
                    hasTooltip = true;
                    // The position's description string is lower-cased before it becomes the
                    // Bootstrap placement value.
                    tooltipPlacement = iconDescription.Tooltip.Position.ToDescriptionString().ToLower();
                    tooltipText = iconDescription.Tooltip.Text;
                }

                badges = iconDescription.Badges;
            }

            // Applied after the status switch, so Enabled false overrides an Active or Enabled
            // status. Status Active with Enabled false keeps "btn-active" and also disables the
            // button.
            if (!Enabled)
            {
                isDisabled = true;
            }

            string iconClass = Type == ButtonType.Icon ? "material-icons material-icons-buttons" : "";
            string opacityClass = isDisabled ? "opacity-25" : "";

            // The sequence numbers are fixed literals so Blazor's diffing can match frames between
            // renders. Elements 12 to 15 exist only while badges is positive.
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "id", InternalId);
            builder.AddAttribute(2, "class", $"{_classes} {statusClass} text-weight-500-size-12");
            builder.AddAttribute(3, "style", $"{Style} {_styles}");
            builder.AddMultipleAttributes(4, UserAttributes);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WhenClicked));
            // Blazor omits a boolean attribute whose value is false, so enabled buttons carry no
            // disabled attribute.
            builder.AddAttribute(6, "disabled", isDisabled);
            // Without a tooltip the toggle is empty, but the other data-bs attributes are still
            // written.
            builder.AddAttribute(7, "data-bs-toggle", hasTooltip ? "tooltip" : "");
            builder.AddAttribute(8, "data-bs-placement", tooltipPlacement);
            builder.AddAttribute(9, "data-bs-custom-class", "ins-tooltip");
            builder.AddAttribute(10, "data-bs-title", tooltipText);
            builder.AddAttribute(11, "data-bs-trigger", "hover");

            // Only a positive count shows the pill. Counts above 99 are capped in the text, so 7
            // shows "7" and 150 shows "99+".
            if (badges > 0)
            {
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "badge position-absolute badge-custom rounded-pill text-weight-300-size-10");
                builder.AddContent(14, badges > 99 ? "99+" : badges.ToString());
                builder.AddMarkupContent(15, "<span class=\"visually-hidden\">unread messages</span>");
                builder.CloseElement();
            }

            // Text goes into this inner span. For icon buttons it gets the material-icons classes,
            // and opacity-25 is added whenever the button is disabled.
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", $"{iconClass} {opacityClass}");
            builder.AddContent(18, Text);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
