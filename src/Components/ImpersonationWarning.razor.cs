/*
 * Shows a red alert naming the impersonated user when the current token carries an isImpersonating
 * claim. OnInitializedAsync reads the claims, overwrites GTID and DisplayName from them and clears
 * isHidden. BuildRenderTree always emits the div but keeps it hidden until then.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvlaLio.Client.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Security.Claims;

namespace EvlaLio.Client.Components
{
    public class ImpersonationWarning : ComponentBase
    {
        private bool isHidden { get; set; } = true;

        [Inject] ITokenService TokenService { get; set; }


        [Parameter]
        public string DisplayName { get; set; }

        [Parameter]
        public string GTID { get; set; }
        [Parameter]
        public string Username { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-danger");
            builder.AddAttribute(2, "role", "alert");
            // A true value renders the bare hidden attribute, while false drops it and shows the
            // alert.
            builder.AddAttribute(3, "hidden", isHidden);
            builder.AddMarkupContent(4, "\n   You are now impersonating ");
            builder.AddContent(5, DisplayName);
            builder.AddContent(6, " (");
            builder.AddContent(7, GTID);
            builder.AddMarkupContent(8, ").\n");
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // This await sits outside the try, so only failures in the claim lookup below are
            // caught and logged.
            var claims = await TokenService.GetClaims();
            try
            {
                var impersonatingClaim = claims?.FirstOrDefault(c => c.Type == "isImpersonating");
                // Only the presence of the claim is checked, not its value; missing GTID or
                // displayName claims fall back to empty strings.
                if (impersonatingClaim != null)
                {
                    GTID = claims?.FirstOrDefault(c => c.Type == "GTID")?.Value ?? "";
                    DisplayName = claims?.FirstOrDefault(c => c.Type == "displayName")?.Value ?? "";
                    isHidden = false;
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
