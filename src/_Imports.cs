/*
 * Defines an empty component in the root client namespace. Its BuildRenderTree adds nothing, so
 * rendering it produces no output. The using directives above bring the service, model and
 * shared-view namespaces into scope for this file only.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http;
using System.Net.Http.Json;
using System.Web;
using System.Text.Json;
using System.ComponentModel.DataAnnotations;
using BbTsClientCore;
using BbTsClientCore.Models;
using EvlaLio.Client;
using EvlaLio.Client.Components;
using EvlaLio.Client.Services;
using EvlaLio.Client.Interfaces;
using EvlaLio.Client.Views.Shared;
using Models.Database;

namespace EvlaLio.Client
{
    public class _Imports : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }
    }
}
