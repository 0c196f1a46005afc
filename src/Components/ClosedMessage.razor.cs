/*
 * Page at /closed that always shows a Closed heading. Below it, it adds the HTML text stored under
 * the MARKETPLACE_CLOSED_MESSAGE config key when that setting exists.
 */
using System.Threading.Tasks;
using EvlaLio.Client.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Models.Database;

namespace EvlaLio.Client.Components
{
    [Route("/closed")]
    public class ClosedMessage : ComponentBase
    {
        [Inject] private IMealplanService MealplanService { get; set; }


        public string message;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Closed</h3>");
            if (message != null)
            {
                // The cast makes the stored text render as raw HTML markup rather than encoded
                // text.
                builder.AddContent(1, (MarkupString)message);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            GtConfigSetting banner = await MealplanService.GetConfigSettingAsync("MARKETPLACE_CLOSED_MESSAGE");
            if(banner != null)
            {
                message = banner.Value;
            }
        }
    }
}
