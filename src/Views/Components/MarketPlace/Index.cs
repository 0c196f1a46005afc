/*
 * Marketplace page that lays out a faculty/staff message, two configurable banners, the plan list
 * and a balance dashboard in a responsive grid. On initialisation it sends the user to an
 * unavailable page or to the login page when the meal plan service reports either condition.
 * Otherwise it reads the signed-in user's GTID from the token claims. The render tree depends on
 * none of the fields, so the child components are built on the first render, before these checks
 * finish.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using EvlaLio.Client.Components;
using EvlaLio.Client.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Models.API;

namespace EvlaLio.Client.Views.Components.MarketPlace
{
    [Route("/marketplace")]
    public class Index : ComponentBase
    {
        private List<TermWithMealplan> mealplans = new();
        private int choosenMealplan;
        private string Message = "";
        private string choosenTermCode = "";
        private bool isButtonDisabled = true;
        private bool isEligible;

        [Inject] private IBuzzApiService BuzzApiService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private ITokenService TokenService { get; set; }
        [Inject] private IMealplanService MealplanService { get; set; }
        bool isChecked;
        IEnumerable<Claim> claims;
    
        string? gtid;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Soup's On!</h3>\n");
            builder.AddMarkupContent(1, "<p>Go 'head and grab you a bowl!</p>\n\n");

            builder.OpenComponent<FacultyStaffMessage>(2);
            builder.CloseComponent();

            // The two banners pass the numbers 1 and 2, so they read the config keys Banner1 and
            // Banner2.
            builder.OpenComponent<BannerMessage>(3);
            builder.AddAttribute(4, nameof(BannerMessage.PageBannerNumber), 1);
            builder.CloseComponent();

            builder.OpenComponent<BannerMessage>(5);
            builder.AddAttribute(6, nameof(BannerMessage.PageBannerNumber), 2);
            builder.CloseComponent();

            // The sequence numbers are fixed literals so the renderer can match elements between
            // renders.
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "container-fluid");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-12 col-md-9");
            builder.OpenComponent<AvailiablePlans>(13);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            // order-first places the dashboard column before the plans column. On narrow screens
            // both span 12 columns and the dashboard stacks on top; from md up it takes 3 of 12
            // columns beside the 9-column plans.
            builder.AddAttribute(15, "class", "col-12 col-md-3 order-first mb-3");
            builder.OpenComponent<BalanceDashboard>(16);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Availability is checked before authentication, and each redirect returns at once, so
            // no claims are read for a user who is leaving the page.
            if (!await MealplanService.IsAvailable())
            {
                NavigationManager.NavigateTo("/system-unavailable");
                return;
            }
            if (!await MealplanService.IsAuthenticatedAsync())
            {
                NavigationManager.NavigateTo("/login");
                return;
            }

            claims = await TokenService.GetClaims();
            // First expects a GTID claim in the token and throws if none is present.
            gtid = claims.First(c => c.Type == "GTID").Value;
            StateHasChanged();
        }
        void ChooseMealplan(int PlanId, string termCode)
        {
            choosenTermCode = termCode;
            choosenMealplan = PlanId;
        }
        private void CheckboxChanged()
        {
            if (isChecked)
            {
                isChecked = false;
                isButtonDisabled = true;
            }
            else
            {

                isChecked = true;
                isButtonDisabled = false;

            }
            StateHasChanged();
        }
    }

}
