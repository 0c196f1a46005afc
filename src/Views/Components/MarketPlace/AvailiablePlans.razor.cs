using EvlaLio.Client.Callbacks;
using EvlaLio.Client.Interfaces;
using Microsoft.AspNetCore.Components;
using Models.API;

namespace EvlaLio.Client.Views.Components.MarketPlace;

/// <summary>
/// The terms with the plans on sale, one plan to choose, and the purchase once the agreement box
/// is ticked.
/// </summary>
public partial class AvailiablePlans
{
    [Inject] private IMealplanService MealplanService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    private List<TermWithMealplan> mealplans = new();
    private bool isLoading = true;
    private int choosenMealplan;
    private string choosenTermCode = "";
    private bool isChecked;
    private string Message = "";

    public event EventHandler<TermsWithMealplanChangedEventArgs> AvailableMealplansChanged;

    protected override async Task OnInitializedAsync()
    {
        AvailableMealplansChanged += UpdateAvailableMealplans;
        // Cached plans arrive first, if any, then the server's.
        await MealplanService.GetAvailableMealplansFromCache(AvailableMealplansChanged);
    }

    private void UpdateAvailableMealplans(object sender, TermsWithMealplanChangedEventArgs e)
    {
        mealplans = e.termsWithMealplans;
        isLoading = false;
        StateHasChanged();
    }

    private void ChooseMealplan(int planID, string termCode)
    {
        choosenTermCode = termCode;
        choosenMealplan = planID;
    }

    /// <summary>
    /// A recorded purchase leads to the history, which confirms it; otherwise the server's message
    /// is shown.
    /// </summary>
    private async Task Purchase()
    {
        var (actionID, message) = await MealplanService.PurchaseMealplan(new PurchasePlanRequest
        {
            TermCode = choosenTermCode,
            MealplanID = choosenMealplan
        });

        if (actionID > 0)
        {
            NavigationManager.NavigateTo($"/marketplace/history?id={actionID}");
            return;
        }

        Message = message;
    }
}
