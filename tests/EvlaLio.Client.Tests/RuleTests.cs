/*
 * Checks the market's rules, branches and error paths through the Site harness. Each test builds a
 * fresh Site, signed in as gburdell3 unless given null, and edits the server's MarketState
 * directly. It then either calls a client service taken from the bUnit container or renders a
 * component and waits on its markup, the navigation URI or the recorded telemetry. Several tests
 * change State between two steps so that a branch is taken partway through, and localStorage reads
 * are faked with JSInterop setups.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using EvlaLio.Client.Callbacks;
using EvlaLio.Client.Components;
using EvlaLio.Client.Interfaces;
using EvlaLio.Client.Views.Components.MarketPlace;
using EvlaLio.Client.Views.Shared;
using EvlaLio.Stubs.Server;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using MarketIndex = EvlaLio.Client.Views.Components.MarketPlace.Index;

namespace EvlaLio.Client.Tests;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public async Task MarketIsClosedUnlessTheSettingParsesAsFalse()
    {
        // Null skips the login request, so this runs signed out.
        using var site = new Site(null);
        var mealplans = site.Browser.Services.GetRequiredService<IMealplanService>();
        // With the seeded setting untouched, the market reads as open.
        Assert.False(await mealplans.IsClosed());

        // A value that is not a boolean, such as "not yet", counts as closed.
        site.State.Settings.Single(s => s.Code == "IS_MARKETPLACE_CLOSED").Value = "not yet";
        Assert.True(await mealplans.IsClosed());

        // With the setting row removed entirely, the market is also closed, so a missing setting
        // is not read as open.
        site.State.Settings.RemoveAll(s => s.Code == "IS_MARKETPLACE_CLOSED");
        Assert.True(await mealplans.IsClosed());
    }

    [Fact]
    public async Task ACorruptedDatabaseCountsAsAvailableAnUnknownStatusDoesNot()
    {
        using var site = new Site(null);
        var mealplans = site.Browser.Services.GetRequiredService<IMealplanService>();

        // Only dbCorrupted is accepted here; dbNotInitialized and an arbitrary status such as
        // Rebooting both read as unavailable.
        site.State.Statuses["mealplan-db"] = "dbCorrupted";
        Assert.True(await mealplans.IsAvailable());

        site.State.Statuses["mealplan-db"] = "dbNotInitialized";
        Assert.False(await mealplans.IsAvailable());

        site.State.Statuses["mealplan-db"] = "Rebooting";
        Assert.False(await mealplans.IsAvailable());
    }

    [Fact]
    public void PagesRedirectClosedBeforeUnavailableBeforeSignedOut()
    {
        // A site of its own for each case, so that no page of the case before redirects late.
        string RedirectOf<TPage>(Action<MarketState> change) where TPage : IComponent
        {
            using var site = new Site(null);
            change(site.State);
            var page = site.Browser.Render<TPage>();
            page.WaitForState(() => !site.Uri.EndsWith("localhost/"));
            return site.Uri;
        }
        void Offline(MarketState state) => state.Statuses["mealplan-db"] = "Offline";

        // Signed out with everything up, both pages send the user to /login.
        Assert.EndsWith("/login", RedirectOf<MarketIndex>(state => { }));
        Assert.EndsWith("/login", RedirectOf<History>(state => { }));
        // An Offline status outranks the missing sign-in.
        Assert.EndsWith("/system-unavailable", RedirectOf<History>(Offline));
        // Offline and closed together still give /closed, which fixes the order as closed, then
        // unavailable, then signed out.
        Assert.EndsWith("/closed", RedirectOf<History>(state =>
        {
            Offline(state);
            state.Settings.Single(s => s.Code == "IS_MARKETPLACE_CLOSED").Value = "true";
        }));
    }

    [Fact]
    public void MealsLineFollowsTheBoardPlans()
    {
        using var site = new Site();
        var user = site.User("gburdell3");
        string MealsLine(params BoardPlan[] plans)
        {
            // The user's plans are replaced on the server, so the next render fetches the new
            // list.
            user.BoardPlans = plans.ToList();
            var cut = site.Browser.Render<BalanceDashboard>();
            cut.WaitForAssertion(() => Assert.Contains("Balances", cut.Markup));
            // The meals line is the first list item.
            return cut.FindAll("li")[0].TextContent.Trim();
        }

        // With an unlimited plan next to a weekly one, the line shows the unlimited plan's Name.
        Assert.Equal("Meals Remaining: Unlimited Plan", MealsLine(
            new BoardPlan { Kind = "unlimited", Name = "Unlimited Plan" }, new BoardPlan { Kind = "weekly", Remaining = 3 }));
        // A block plan shows its Remaining count, here 40, for the semester.
        Assert.Equal("Meals Remaining: 40 for the semester.", MealsLine(new BoardPlan { Kind = "block", Remaining = 40 }));
        Assert.Equal("Meals Remaining: No plans on your account.", MealsLine());
        // With an empty GTID, the no-card-holder text appears even though a weekly plan is set, so
        // this check takes precedence over the plans.
        user.GTID = "";
        Assert.Equal("Meals Remaining: No card holder with this GTID.", MealsLine(new BoardPlan { Kind = "weekly", Remaining = 3 }));
    }

    [Fact]
    public async Task TransactServiceHandsOnNullOnlyWhenNothingWasCached()
    {
        using var site = new Site();
        // With null accounts, both fund lines show the unavailable text rather than failing the
        // render.
        site.User("gburdell3").Accounts = null!;
        var cut = site.Browser.Render<BalanceDashboard>();
        cut.WaitForAssertion(() => Assert.Contains("Dining Dollars: Info Currently Unavailable", cut.Markup));
        Assert.Contains("Faculty/Staff Dining Funds: Info Currently Unavailable", cut.Markup);

        // The cached board-balances entry holds BlockRemaining 7. The client logs out before the
        // call, and exactly one callback is expected, carrying the cached 7 rather than null.
        site.Browser.JSInterop.Setup<string>("localStorage.getItem", "board-balances").SetResult("{\"HasBlock\":true,\"BlockRemaining\":7}");
        await site.Client.GetAsync("/logout");
        var handedOn = new List<TransactBoardPlanBalanceChangedEventArgs>();
        await site.Browser.Services.GetRequiredService<ITransactService>().GetBoardBalancesFromCache((s, e) => handedOn.Add(e));
        Assert.Equal(7, Assert.Single(handedOn).boardBalancesByGTIDResponse!.BlockRemaining);
    }

    [Fact]
    public async Task AStoredNullReadsBackAsNull()
    {
        using var site = new Site(null);
        var storage = site.Browser.Services.GetRequiredService<ISecureStorageService>();
        // Whatever storing null writes to localStorage.setItem is fed back through getItem, so the
        // read-back must come out as null.
        await storage.SetItemAsync<List<int>>("order-history", null!);
        var stored = (string)site.Browser.JSInterop.VerifyInvoke("localStorage.setItem").Arguments[1]!;
        site.Browser.JSInterop.Setup<string>("localStorage.getItem", "order-history").SetResult(stored);

        Assert.Null(await storage.GetItemAsync<List<int>>("order-history"));
    }

    [Fact]
    public async Task OrderHistoryCallsBackAgainOnlyWhenTheServerDiffersFromTheCache()
    {
        using var site = new Site();
        var user = site.User("gburdell3");
        // This buys meal plan 2 for term 202702, which becomes action 1.
        site.State.Buy(user, "202702", 2);
        // The cache is seeded with exactly what the server returns now, so the first call finds no
        // difference.
        var cached = JsonSerializer.Serialize(await site.Client.GetFromJsonAsync<List<Models.API.PurchasedPlanResponse>>("/api/MarketPlace/PurchasedPlans"));
        site.Browser.JSInterop.Setup<string>("localStorage.getItem", "order-history").SetResult(cached);
        var mealplans = site.Browser.Services.GetRequiredService<IMealplanService>();
        var calls = new List<OrderHistoryChangedEventArgs>();

        await mealplans.GetOrderHistoryFromCache((s, e) => calls.Add(e));
        // A single callback marked WasInCache shows that a matching server answer does not call
        // back again.
        Assert.True(Assert.Single(calls).WasInCache);

        // Cancelling action 1 makes the server differ from the unchanged cache. The second call
        // then adds two callbacks, three in all, and the last holds the server's list with the
        // plan marked IsRemoved.
        site.State.Cancel(user, 1);
        await mealplans.GetOrderHistoryFromCache((s, e) => calls.Add(e));
        Assert.Equal(3, calls.Count);
        Assert.True(calls[2].purchasedPlans.Single().IsRemoved);
    }

    [Fact]
    public void PurchaseConfirmationShowsOnlyForAMatchingId()
    {
        using var site = new Site();
        site.State.Buy(site.User("gburdell3"), "202702", 2);
        // Neither a non-matching id (7, while the bought action is 1) nor a missing id may reveal
        // the success alert.
        foreach (var address in new[] { "/marketplace/history?id=7", "/marketplace/history" })
        {
            site.Open(address);
            var cut = site.Browser.Render<History>();
            cut.WaitForAssertion(() => Assert.Contains("15 Meals a Week", cut.Markup));
            Assert.True(cut.Find("div.alert-success").HasAttribute("hidden"));
        }
    }

    [Fact]
    public void SaveChangesActsOnlyAfterCancelMe()
    {
        using var site = new Site();
        var cut = site.HistoryAfterBuying();
        cut.WaitForElement("#btn_cancel_1");

        // A click on the dialog's primary button before any Cancel me click must do nothing. Only
        // one Cancelled event and one action-cancelled message may come from the sequence.
        cut.Act("#confirm-cancellation .btn-primary", e => e.Click());
        cut.Act("#btn_cancel_1", e => e.Click());
        cut.Act("#confirm-cancellation .btn-primary", e => e.Click());

        cut.WaitForAssertion(() => Assert.Contains("action cancelled", cut.Markup));
        Assert.Equal(new[] { "Cancelled" }, site.Telemetry.Names);
    }

    [Fact]
    public void ARefusedCancelIsReportedAndTrackedAsAnError()
    {
        using var site = new Site();
        var cut = site.HistoryAfterBuying();
        cut.Act("#btn_cancel_1", e => e.Click());
        // The cancel deadline is moved into the past only after the dialog opens, so the server
        // refuses the confirmed cancel.
        site.State.Terms[0].CancelBy = DateTime.Now.AddDays(-1);

        cut.Act("#confirm-cancellation .btn-primary", e => e.Click());

        cut.WaitForAssertion(() => Assert.Contains("error cancelling action.", cut.Markup));
        // The attempt is tracked first and the ERROR event after it.
        Assert.Equal(new[] { "Cancelled", "ERROR - Cancelled" }, site.Telemetry.Names);
    }

    [Fact]
    public void AFailedPurchaseShowsTheServersMessage()
    {
        using var site = new Site();
        var cut = site.Browser.Render<AvailiablePlans>();
        cut.Act("#plan_202702_2", e => e.Change(true));
        cut.Act("#agreement", e => e.Change(true));
        // Choosing a plan and ticking the agreement enables the purchase button.
        cut.WaitForAssertion(() => Assert.False(cut.Find("#btn_purchase").HasAttribute("disabled")));
        // Plan 2 is removed from the term after the button enables, so the server rejects the
        // purchase.
        site.State.Terms[0].Mealplans.RemoveAll(m => m.ID == 2);

        cut.Act("#btn_purchase", e => e.Click());

        cut.WaitForAssertion(() => Assert.Contains("Unknown meal plan 2 for Spring 2027.", cut.Markup));
        // The server's message is shown, and the browser stays on the root URI.
        Assert.EndsWith("/", site.Uri);
    }

    [Fact]
    public void SignedOutMenusHideTheHistoryLinkAndAnUnavailableOneHidesTheSettingLinks()
    {
        using var site = new Site(null);
        var signedOut = site.Browser.Render<NavLinks>();
        signedOut.WaitForAssertion(() => Assert.Contains("Key Dates", signedOut.Markup));
        // Signed out, the menu keeps Key Dates but drops the Mealplan Changes link.
        Assert.DoesNotContain("Mealplan Changes", signedOut.Markup);

        // With the database Offline, the mobile menu drops Key Dates but keeps /about.
        site.State.Statuses["mealplan-db"] = "Offline";
        var unavailable = site.Browser.Render<NavLinksMobile>();
        Assert.DoesNotContain("Key Dates", unavailable.Markup);
        Assert.Contains("/about", unavailable.Markup);
    }

    [Fact]
    public void ImpersonationWarningStaysHiddenWithoutTheClaim()
    {
        using var site = new Site();
        // Behind registers a second HttpClient that goes through the gate. With no Path set, every
        // request the component makes waits until Opened completes.
        var gate = site.Behind(new Gate());
        var cut = site.Browser.Render<ImpersonationWarning>();
        // Held back past the first render, the claims bring a second one.
        gate.Opened.SetResult();
        cut.WaitForState(() => cut.RenderCount > 1);
        // gburdell3 carries no impersonation claim, so the danger alert stays hidden even after
        // the claims arrive.
        Assert.True(cut.Find("div.alert-danger").HasAttribute("hidden"));
    }
}
