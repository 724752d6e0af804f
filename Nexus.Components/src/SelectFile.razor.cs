/*
 * Describes the file entry that InsDropdown appends after its items. Type is fixed to File,
 * SingleFile picks the singular or plural label, OnClick receives this object when the entry is
 * clicked, and AvailableExtension starts as an empty list.
 */
using Nexus.Services;
using Nexus.Components;
using System;
using System.Collections.Generic;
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
    public class SelectFile : ISelectFileOrFolder
    {
        public SelectorType Type => SelectorType.File;
        public bool SingleFile { get; set; } = false;
        public Func<ISelectFileOrFolder, Task>? OnClick { get; set; } = null;
        public List<string> AvailableExtension { get; set; } = [];
    }
}
