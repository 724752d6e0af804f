/*
 * Describes a folder entry. Type is fixed to Folder, so InsDropdown shows the "Select folder ..."
 * item and, when it is clicked, passes this object to OnClick, which starts as null.
 */
using Nexus.Services;
using Nexus.Components;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using static Microsoft.AspNetCore.Components.Web.RenderMode;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using System.Threading.Tasks;
namespace Nexus.Components
{
    public class SelectFolder : ISelectFileOrFolder
    {
        public SelectorType Type => SelectorType.Folder;
        public Func<ISelectFileOrFolder, Task>? OnClick { get; set; }
    }
}
