/*
 * Razor component code-behind that loads balances for display: startup first checks that the meal
 * plan service is available and the user is authenticated, redirecting and stopping if either
 * check fails. Otherwise it attaches a handler to each of two events and passes each event to a
 * transact service cache method. Each handler turns its event data into display strings in the
 * component's fields, clears its loading flag and calls StateHasChanged to re-render.
 */
using EvlaLio.Client.Callbacks;
using EvlaLio.Client.Interfaces;
using BbTsClientCore.Models.Response;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Diagnostics;
using System.Threading.Tasks;
using Models.API;
namespace EvlaLio.Client.Views.Components.MarketPlace;


public partial class BalanceDashboard
{
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private ITokenService TokenService { get; set; }
    [Inject] private IMealplanService MealplanService { get; set; }
    [Inject] private ITransactService TransactService { get; set; }
    /// <summary>
    /// Each flag starts true and is cleared only by its handler, on both the data and the
    /// unavailable paths; an exception inside a handler leaves it true.
    /// </summary>
    private bool isLoadingSVABalance = true;
    private bool isLoadingBoardBalance = true;
    /// <summary>
    /// Balances are kept as display strings and read "0" until a handler replaces them.
    /// </summary>
    private string _diningDollarsBalance = "0";
    private string _lorneDorFundsBalance = "0";
    private string _boardBalance = "Info Currently Unavailable";
    private string _mealsRemaining = "Info Currently Unavailable";
    private string _facStaffDiningBalance = "0";
    private List<TransactStoredValueAccount> transactStoredValueAccounts;

    public event EventHandler<TransactSVABalanceChangedEventArgs> TransactSVABalanceChangedEvent;
    public event EventHandler<TransactBoardPlanBalanceChangedEventArgs> TransactBoardPlanBalanceChangedEvent;

    protected override async Task OnInitializedAsync()
    {
        // Availability is checked before authentication. Each failure navigates away and returns
        // before any handler is subscribed.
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
        // The subscription must come first: inside the class the event name yields its current
        // delegate, so the service gets a delegate that includes the handler. Subscribing
        // afterwards would pass null.
        TransactSVABalanceChangedEvent += UpdateTransactPlanBalances;
        await TransactService.GetStoredAccountBalancesFromCache(TransactSVABalanceChangedEvent);
        TransactBoardPlanBalanceChangedEvent += UpdateBoardPlanBalance;
        await TransactService.GetBoardBalancesFromCache(TransactBoardPlanBalanceChangedEvent);
    }

    private void UpdateTransactPlanBalances(object sender, TransactSVABalanceChangedEventArgs e)
    {
        try
        {
            Console.WriteLine(e.transactStoredValueAccounts?.Any(acct => acct.TypeId.Equals(331)));
            if (e.transactStoredValueAccounts != null)
            {
                // The first account with TypeId 331 supplies the value. For example, a balance of
                // 25 gives "25", and no matching account gives "0".
                _diningDollarsBalance = e.transactStoredValueAccounts?.Any(acct => acct.TypeId.Equals(331)) != true ? "0" : e.transactStoredValueAccounts?.FirstOrDefault(acct => acct.TypeId.Equals(331))?.Balance.ToString() ?? "0";
                _lorneDorFundsBalance = e.transactStoredValueAccounts?.Any(acct => acct.TypeId.Equals(11)) != true ? "0" : e.transactStoredValueAccounts?.FirstOrDefault(acct => acct.TypeId.Equals(11))?.Balance.ToString() ?? "0";
                var facultyStaffBalance = e.transactStoredValueAccounts?.Any(acct => acct.TypeId.Equals(92)) != true ? "0" : e.transactStoredValueAccounts?.FirstOrDefault(acct => acct.TypeId.Equals(92))?.Balance.ToString() ?? "0";
                var facultyStaffBonusBalance = e.transactStoredValueAccounts?.Any(acct => acct.TypeId.Equals(482)) != true ? "0" : e.transactStoredValueAccounts?.FirstOrDefault(acct => acct.TypeId.Equals(482))?.Balance.ToString() ?? "0";
                // For example, TypeId 92 with a balance of 100 and no TypeId 482 account gives
                // "100 (+0 bonus)".
                _facStaffDiningBalance = facultyStaffBalance + " (+" + facultyStaffBonusBalance + " bonus)";
            }
            else
            {
                // A null account list marks all three values unavailable rather than zero.
                _diningDollarsBalance = "Info Currently Unavailable";
                _lorneDorFundsBalance = "Info Currently Unavailable";
                _facStaffDiningBalance = "Info Currently Unavailable";
            }
            isLoadingSVABalance = false;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Only the stack trace is logged; the fields keep their previous values and no
            // re-render is requested.
            Console.WriteLine(ex.StackTrace);
        }
    }

    private void UpdateBoardPlanBalance(object sender, TransactBoardPlanBalanceChangedEventArgs e)
    {
        try
        {
            Console.WriteLine(System.Text.Json.JsonSerializer.Serialize(e.boardBalancesByGTIDResponse));
            if (e?.boardBalancesByGTIDResponse != null)
            {
                var balanceInfo = e.boardBalancesByGTIDResponse;

                // The error and unlimited cases each set their own text, clear the flag, re-render
                // and return early, so later branches never see them.
                if (balanceInfo.HasError)
                {
                    _mealsRemaining = balanceInfo.ErrorMessage;
                    isLoadingBoardBalance = false;
                    StateHasChanged();
                    return;
                }

                if (balanceInfo.HasUnlimited)
                {
                    _mealsRemaining = balanceInfo.UnlimitedPlanName;
                    isLoadingBoardBalance = false;
                    StateHasChanged();
                    return;
                }

                // Weekly and block counts combine. For example, 3 weekly and 10 block meals give
                // "3 remaining for the week. 10 for the semester."
                if (balanceInfo.HasWeekly)
                {
                    _mealsRemaining = $"{balanceInfo.WeeklyRemaining} remaining for the week. ";
                }

                if (balanceInfo.HasBlock)
                {
                    // Block text is appended when the current text contains "week", and replaces
                    // it otherwise.
                    if (_mealsRemaining.Contains("week"))
                    {
                        _mealsRemaining += $"{balanceInfo.BlockRemaining} for the semester.";
                    }
                    else
                    {
                        _mealsRemaining = $"{balanceInfo.BlockRemaining} for the semester.";
                    }
                }
                // Error and unlimited have already returned by this point, so this effectively
                // fires when there is neither a weekly nor a block plan.
                if (!balanceInfo.HasError && !balanceInfo.HasUnlimited && !balanceInfo.HasWeekly && !balanceInfo.HasBlock)
                {
                    _mealsRemaining = "No plans on your account.";
                }
            }
            else
            {
                // A missing response sets both board fields to the unavailable text, and the flag
                // is still cleared below.
                _boardBalance = "Info Currently Unavailable";
                _mealsRemaining = "Info Currently Unavailable";
            }
            isLoadingBoardBalance = false;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.StackTrace);
        }
    }
}
