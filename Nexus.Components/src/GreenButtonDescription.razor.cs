/*
 * Has no members. It is accepted only as the Description of a Green button, since InsButton
 * rejects any description whose exact type differs.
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
namespace Nexus.Components
{
    public class GreenButtonDescription : IButtonDescription
    {
    }
}
