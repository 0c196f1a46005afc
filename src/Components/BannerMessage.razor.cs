/*
 * Shows one configurable alert banner. The PageBannerNumber parameter selects a config setting
 * whose JSON value supplies the colour scheme, the HTML text and an on/off flag.
 * OnInitializedAsync fills the private fields that BuildRenderTree reads.
 */
using System.Threading.Tasks;
using EvlaLio.Client.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Models;
using Models.Database;
using System.Text.Json;

namespace EvlaLio.Client.Components
{
    public class BannerMessage : ComponentBase
    {
        
        private string className;
        
        private string pageBannerCode;
        [Parameter] public int PageBannerNumber { get; set; }
        [Inject] private IMealplanService MealplanService { get; set; }
        private MarkupString ChildContent;
        private bool IsVisible;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // IsVisible starts false, so nothing renders while the setting loads, when it is
            // missing, or when its stored flag is off.
            if (!IsVisible)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert " + className);
            builder.AddAttribute(2, "role", "alert");
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Parameters are assigned before this runs, so a PageBannerNumber of 2 looks up the
            // key "Banner2".
            GtConfigSetting banner = await MealplanService.GetConfigSettingAsync("Banner" + PageBannerNumber);

            if (banner != null)
            {
                var bannerDTO = JsonSerializer.Deserialize<BannerMessageDTO>(banner.Value);
                className = "alert-" + bannerDTO.BannerColorScheme;
                ChildContent = (MarkupString)bannerDTO.BannerMessage;
                IsVisible = bannerDTO.IsBannerEnabled;
            }

        }
    }
}
