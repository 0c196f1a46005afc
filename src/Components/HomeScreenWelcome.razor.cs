/*
 * Root page that renders only the HTML stored under the MK_INDEX config key, loaded once at
 * initialisation. It renders nothing before the load finishes or if the setting is missing.
 */
using System.Threading.Tasks;
using EvlaLio.Client.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Models.Database;

namespace EvlaLio.Client.Components
{
    [Route("/")]
    public class HomeScreenWelcome : ComponentBase
    {
        [Inject] private IMealplanService MealplanService { get; set; }


        public string message;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (message != null)
            {
                // The cast to MarkupString emits the setting's tags as HTML instead of escaping
                // them.
                builder.AddContent(0, (MarkupString)message);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            GtConfigSetting banner = await MealplanService.GetConfigSettingAsync("MK_INDEX");
            if (banner != null)
            {
                message = banner.Value;
            }
        }
    }
}
