/*
 * Renders a Bootstrap dropdown. The toggle shows the text of the selected DropDownList entry, or
 * ValueField when none matches, and the menu lists every entry plus an optional file or folder
 * selector item. Picking an entry raises OnSelectionChanged with the entry's key; the component
 * does not change SelectedValue itself. After a render, the space beside the element is measured
 * once through JavaScript and used as the menu's maximum height. When the space below or above is
 * under the threshold, the component flips OpenUpwards and measures the other side.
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
using Nexus.Services;
using Nexus.Core.Shared;
namespace Nexus.Components
{
    public class InsDropdown : ComponentBase
    {
        [Inject] 
        public IJSRuntime JS { get; set; } = null!;
        [Parameter(CaptureUnmatchedValues = true)] 
        public Dictionary<string, object> UserAttributes { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Serves as the root div id, as the argument to the JavaScript height measurements and as
        /// the suffix of the "dropdown-tooltip-" id.
        /// </summary>
        [Parameter, EditorRequired] 
        public string Id { get; set; }
        /// <summary>
        /// Keys are what OnSelectionChanged receives and what SelectedValue is matched against.
        /// Values are the visible labels.
        /// </summary>
        [Parameter] 
        public Dictionary<string, string> DropDownList { get; set; } = [];
        [Parameter] 
        public string ValueField { get; set; } = "Select";
        [Parameter] 
        public EventCallback<string> OnSelectionChanged { get; set; }
        [Parameter] 
        public string? SelectedValue { get; set; }
        [Parameter] 
        public bool ShowArrow { get; set; } = true;
        /// <summary>
        /// When false, no max-height is written, but the height is still measured and still drives
        /// the upward transform.
        /// </summary>
        [Parameter] 
        public bool DynamicHeight { get; set; } = true;
        /// <summary>
        /// Only Text, Warning and Error have a background. Any other value throws on render.
        /// </summary>
        [Parameter] 
        public DropdownValueStyle ValueStyle { get; set; } 
        [Parameter] 
        public ISelectFileOrFolder? SelectFileOrFolder { get; set; }
        /// <summary>
        /// Switches the toggle text to the material-icons class, the lighter colour and narrower
        /// padding.
        /// </summary>
        [Parameter] 
        public bool AsIcon { get; set; }
        /// <summary>
        /// Also flipped by OnAfterRenderAsync when there is too little room. If the parent passes
        /// this parameter, a later parent re-render assigns the parent's value again.
        /// </summary>
        [Parameter] 
        public bool OpenUpwards { get; set; }
        /// <summary>
        /// The setter calls StateHasChanged, so each assignment queues a re-render with the new
        /// max-height.
        /// </summary>
        private int AvailableHeight { 
            get { return _availableHeight; }
            set {
                _availableHeight = value;
                StateHasChanged();
            } 
        }
        /// <summary>
        /// Used until the first successful measurement, and kept if that measurement returns zero
        /// or less.
        /// </summary>
        private int _availableHeight = 150;
        /// <summary>
        /// Cleared before the first await, so re-renders queued during measurement do not measure
        /// again. The measurement happens once per component instance.
        /// </summary>
        private bool _shouldCheckAvailableHeight = true;
        private string _styles => new StyleBuilder()
                        .AddStyle("color", "#3C5160", AsIcon == false)
                        .AddStyle("color", "#90A6BE", AsIcon == true)

                        .AddStyle("font-size", "12px")
                        .AddStyle("font-weight", "500")
                    .Build();
        /// <summary>
        /// Worked cases, with 20 px kept as margin: a measured 200 gives 180. A measured 45 leaves
        /// 25, which is not above 30, so the direction flips and the other side's raw value is used
        /// without the margin, even if it is zero. A measurement of 0 or less keeps the current
        /// height. Any failure is logged, and the finally block re-renders in every case.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_shouldCheckAvailableHeight)
            {
                _shouldCheckAvailableHeight = false;

                try
                {
                    int height = await GetAvailableHeight();

                    if (height > 0)
                    {
                        if (height - 20 > 30)
                        {
                            AvailableHeight = height - 20;
                        }
                        else
                        {
                            OpenUpwards = !OpenUpwards;
                            var newAvailableHeight = await GetAvailableHeight();
                            AvailableHeight = newAvailableHeight;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Dropdown try calculate max height");
                }
                finally
                {
                    StateHasChanged();
                }
            }

            await base.OnAfterRenderAsync(firstRender);
        }
        /// <summary>
        /// Reads OpenUpwards at call time, which is why the flip happens before the second
        /// measurement.
        /// </summary>
        private async Task<int> GetAvailableHeight()
        {
            int height = 0;

            if (OpenUpwards)
            {
                height = await JS.InvokeAsync<int>("getTopDropdownDimension", Id);
            }
            else
            {
                height = await JS.InvokeAsync<int>("getBottomDropdownDimension", Id);
            }

            return height;
        }
        private async Task OnClickExistingValue(KeyValuePair<string, string> dropDownItem)
        {
            await OnSelectionChanged.InvokeAsync(dropDownItem.Key);
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With {"a":"Apple","b":"Banana"}, SelectedValue "b" shows "Banana", while null, empty
            // or "c" shows ValueField.
            string selectedText = string.IsNullOrEmpty(SelectedValue) || !DropDownList.ContainsKey(SelectedValue)
                ? ValueField
                : DropDownList[SelectedValue];

            string background = ValueStyle switch
            {
                DropdownValueStyle.Text => "btn-secondary",
                DropdownValueStyle.Warning => "bg-custom-warning",
                DropdownValueStyle.Error => "bg-custom-error",
                _ => throw new InvalidOperationException("Background is not implemented for " + ValueStyle.ToString()),
            };

            // With AvailableHeight 180, DynamicHeight true and OpenUpwards true this yields "...
            // max-height: 180px; transform: translateY(180px) !important;". The translate amount
            // is the same measured height.
            string listStyle = "min-width: 100%; width: fit-content; z-index: 10001; background: white; overflow-y: scroll; "
                + (DynamicHeight ? $"max-height: {AvailableHeight}px;" : "")
                + " "
                + (OpenUpwards ? $"transform: translateY({AvailableHeight}px) !important;" : "");

            // The nesting is root div, toggle button, tooltip div, container, row, text column and
            // an optional arrow column. The menu list is a sibling of the button inside the root
            // div.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "class", "dropdown text-weight-500-size-12");
            builder.AddAttribute(3, "style", _styles);
            builder.AddMultipleAttributes(4, UserAttributes);

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", background + " inherit-color inherit-font btn border-0 dropdown-toggle w-100 h-100 p-0");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "data-bs-toggle", "dropdown");
            builder.AddAttribute(9, "aria-expanded", "false");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", "dropdown-tooltip-" + Id);
            builder.AddAttribute(12, "class", "w-100 h-100");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "container-fluid py-1 m-0 " + (AsIcon ? "px-1" : "px-2"));

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row p-0 m-0");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col d-flex align-items-center text-truncate p-0 " + (AsIcon ? "material-icons" : ""));
            builder.AddContent(19, selectedText);
            builder.CloseElement();

            if (ShowArrow)
            {
                builder.AddMarkupContent(20, "<div class=\"col-auto ms-auto d-flex align-items-center p-0\"><span class=\"material-icons ins-dropdown-expander disable-selection-text\">expand_more</span></div>");
            }

            // These closes end the row, container, tooltip div and toggle button, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "ul");
            builder.AddAttribute(22, "class", "inherit-color inherit-font dropdown-menu py-2");
            builder.AddAttribute(23, "style", listStyle);

            // Sequence numbers 24 to 28 repeat for every entry, and no key is set, so entries are
            // diffed by position. Each lambda captures its own iteration's item. Equality with
            // SelectedValue is an ordinal string comparison.
            foreach (var dropDownItem in DropDownList)
            {
                builder.OpenElement(24, "li");
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickExistingValue(dropDownItem)));
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "dropdown-item cursor-pointer " + (dropDownItem.Key == SelectedValue ? "active" : ""));
                builder.AddContent(28, dropDownItem.Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Adds a divider and one more item. Clicking it passes the selector object itself to
            // its OnClick delegate, whose task Blazor awaits before re-rendering.
            if (SelectFileOrFolder is not null)
            {
                builder.AddMarkupContent(29, "<li><hr class=\"dropdown-divider mx-1 my-2\" style=\"color:#EEEEEE !important;\"></li>");

                builder.OpenElement(30, "li");
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectFileOrFolder.OnClick!.Invoke(SelectFileOrFolder)));
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "dropdown-item cursor-pointer");

                switch (SelectFileOrFolder.Type)
                {
                    case SelectorType.File:
                        // The File case casts to SelectFile, and SingleFile chooses the singular
                        // or the plural label.
                        if (((SelectFile)SelectFileOrFolder).SingleFile)
                        {
                            builder.AddMarkupContent(34, "<p class=\"p-0 m-0\">Select file ...</p>");
                        }
                        else
                        {
                            builder.AddMarkupContent(35, "<p class=\"p-0 m-0\">Select files ...</p>");
                        }
                        break;
                    case SelectorType.Folder:
                        builder.AddMarkupContent(36, "<p class=\"p-0 m-0\">Select folder ...</p>");
                        break;
                    default:
                        // A selector type without a label here fails the whole render.
                        throw new InvalidOperationException($"{SelectFileOrFolder.Type} is not implemented it. Implement it in {GetType().FullName}.");
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // These closes end the menu list and the root div.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
