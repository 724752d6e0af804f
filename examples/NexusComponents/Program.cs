// Renders each Nexus component to HTML with Blazor's HtmlRenderer and prints the markup.
// The browser is the components' host: BrowserJsRuntime stands in for its JS runtime.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using Nexus.Components;
using Nexus.Enums;
using Nexus.UiModels;

// Components that inject IJSRuntime all get this one instance, and 240 is the height it answers
// dropdown measurements with.
var services = new ServiceCollection();
services.AddSingleton<IJSRuntime>(new BrowserJsRuntime(availableHeight: 240));
// Using declarations are disposed in reverse order, so the renderer is disposed before the
// provider it takes services from.
await using var provider = services.BuildServiceProvider();
await using var renderer = new HtmlRenderer(provider, NullLoggerFactory.Instance);

async Task Render<T>(string title, Dictionary<string, object?> parameters) where T : IComponent
{
    // HtmlRenderer must be driven on its own Dispatcher, so both the render and the conversion to
    // an HTML string run inside InvokeAsync.
    var html = await renderer.Dispatcher.InvokeAsync(async () =>
    {
        // The dictionary keys are the component's parameter names, and each call renders a new
        // root component with only those parameters set.
        var output = await renderer.RenderComponentAsync<T>(ParameterView.FromDictionary(parameters));
        return output.ToHtmlString();
    });
    Console.WriteLine($"--- {title}");
    Console.WriteLine(html);
}

// One render per button type, each setting different optional parameters, so each block of markup
// shows how that type is drawn.
await Render<InsButton>("InsButton Menu", new() { ["InternalId"] = "btn-menu", ["Text"] = "Open project", ["Type"] = ButtonType.Menu, ["Description"] = new MenuButtonDescription() });
await Render<InsButton>("InsButton Gray", new() { ["InternalId"] = "btn-gray", ["Text"] = "Cancel", ["Type"] = ButtonType.Gray, ["IsFullWidth"] = false });
await Render<InsButton>("InsButton DarkGray", new() { ["InternalId"] = "btn-dark", ["Text"] = "Close", ["Type"] = ButtonType.DarkGray, ["Enabled"] = false });
await Render<InsButton>("InsButton Green", new() { ["InternalId"] = "btn-green", ["Text"] = "Save", ["Type"] = ButtonType.Green, ["IsActive"] = true, ["Class"] = "mt-2" });
await Render<InsButton>("InsButton Icon", new()
{
    ["InternalId"] = "btn-icon", ["Text"] = "notifications", ["Type"] = ButtonType.Icon,
    ["Description"] = new IconButtonDescription(ButtonStatus.Active, new TooltipDescription(true) { Text = "Messages", Position = TooltipPosition.Bottom }, badges: 150),
});

var items = new Dictionary<string, string> { ["dm"] = "DigitalMicrograph", ["emd"] = "Velox", ["ser"] = "TIA" };
await Render<InsDropdown>("InsDropdown with file entry", new()
{
    ["Id"] = "dd-format", ["DropDownList"] = items, ["SelectedValue"] = "emd",
    ["SelectFileOrFolder"] = new SelectFile { SingleFile = false, OnClick = _ => Task.CompletedTask },
});
await Render<InsDropdown>("InsDropdown with folder entry, warning style", new()
{
    ["Id"] = "dd-folder", ["DropDownList"] = items, ["ValueStyle"] = DropdownValueStyle.Warning, ["ShowArrow"] = false,
    ["SelectFileOrFolder"] = new SelectFolder { OnClick = _ => Task.CompletedTask },
});

/// <summary>
/// Stands in for the browser's JS runtime: answers the dropdown's space measurements with the
/// given height and takes the buttons' tooltip scripts. Static rendering runs no
/// OnAfterRenderAsync, so here only removeTooltips (an icon button's Dispose) reaches it.
/// </summary>
sealed class BrowserJsRuntime(int availableHeight) : IJSRuntime
{
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        // Both dropdown measurements return availableHeight (240 here), and the tooltip calls
        // return null. Any other function name throws JSException back to the calling component.
        object? result = identifier switch
        {
            "getTopDropdownDimension" or "getBottomDropdownDimension" => availableHeight,
            "updateTooltips" or "removeTooltips" => null,
            _ => throw new JSException($"Unknown function {identifier}"),
        };
        // The answer is cast to TValue, so a measurement unboxes only when asked for as int or
        // object. The null tooltip answer suits a reference TValue such as the void-result type
        // InvokeVoidAsync asks for.
        return new ValueTask<TValue>((TValue)result!);
    }
}
