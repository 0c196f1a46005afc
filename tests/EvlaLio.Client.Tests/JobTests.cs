using System.Text.Json;
using Bunit;
using EvlaLio.Client.Components;
using EvlaLio.Client.Interfaces;
using EvlaLio.Client.Views.Components.MarketPlace;
using EvlaLio.Client.Views.Pages;
using EvlaLio.Client.Views.Shared;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.API;
using Xunit;
using MarketIndex = EvlaLio.Client.Views.Components.MarketPlace.Index;

namespace EvlaLio.Client.Tests;

/// <summary>One short test a job, through the real components and services.</summary>
public class JobTests
{
    [Fact]
    public void HomeScreenShowsTheWelcomeSetting()
    {
        using var site = new Site(null);
        var cut = site.Browser.Render<HomeScreenWelcome>();
        // The welcome is a setting fetched after the first render, so the check is retried until
        // it appears.
        cut.WaitForAssertion(() => Assert.Contains("<h2>Welcome to Meal Plans</h2>", cut.Markup));
    }

    [Fact]
    public void MarketplaceShowsMessagesPlansAndBalances()
    {
        using var site = new Site();
        var cut = site.Browser.Render<MarketIndex>();
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Soup's On!", cut.Markup);
            Assert.Contains("Faculty and staff: your dining funds", cut.Markup);
            Assert.Contains("Plan changes for Spring 2027 are open.", cut.Markup);
            Assert.Contains("15 Meals a Week", cut.Markup);
            // Two seeded accounts, the faculty/staff one and its bonus, are expected together on
            // one line.
            Assert.Contains("Faculty/Staff Dining Funds: 12.50 (+3.00 bonus)", cut.Markup);
        });
        // No navigation took place. Compare AnOfflineSystemLeadsToTheUnavailablePage, where one
        // status set to Offline moves the index away.
        Assert.EndsWith("/", site.Uri);
    }

    [Fact]
    public void BuyingAPlanNeedsTheAgreementAndLandsOnTheHistory()
    {
        using var site = new Site();
        var cut = site.Browser.Render<AvailiablePlans>();
        // Choosing plan 2 of term 202702 sets both fields that AvailiablePlans sends in its
        // purchase request.
        cut.Act("#plan_202702_2", e => e.Change(true));
        Assert.True(cut.Find("#btn_purchase").HasAttribute("disabled"));
        cut.Act("#agreement", e => e.Change(true));
        cut.WaitForAssertion(() => Assert.False(cut.Find("#btn_purchase").HasAttribute("disabled")));

        cut.Act("#btn_purchase", e => e.Click());

        // Purchases start empty, so Buy numbers this one 0 + 1 = 1. AvailiablePlans navigates on
        // any action ID above zero, hence id=1.
        cut.WaitForAssertion(() => Assert.EndsWith("/marketplace/history?id=1", site.Uri));
        Assert.Equal(2, site.State.Purchases.Single().MealplanID);
    }

    [Fact]
    public void BalancesShowEveryAccountAndTheMeals()
    {
        using var site = new Site();
        var cut = site.Browser.Render<BalanceDashboard>();
        cut.WaitForAssertion(() =>
        {
            // BoardBalances sums Remaining over all weekly plans and, separately, over all block
            // plans. That gives 9 and 18 from the seeded plans.
            Assert.Contains("Meals Remaining: 9 remaining for the week. 18 for the semester.", cut.Markup);
            Assert.Contains("Dining Dollars: 245.75", cut.Markup);
            Assert.Contains("LorneDor Funds: 40.00", cut.Markup);
            Assert.Contains("Faculty/Staff Dining Funds: 12.50 (+3.00 bonus)", cut.Markup);
        });
    }

    [Fact]
    public void OnlyTheEnabledBannerShows()
    {
        using var site = new Site(null);
        var first = site.Browser.Render<BannerMessage>(p => p.Add(b => b.PageBannerNumber, 1));
        var second = site.Browser.Render<BannerMessage>(p => p.Add(b => b.PageBannerNumber, 2));
        // Banner 1's setting is enabled, so its colour scheme ends up in the class. Banner 2's is
        // not, so its component renders no markup at all.
        first.WaitForAssertion(() => Assert.Equal("alert alert-info", first.Find("div[role=alert]").ClassName));
        Assert.Contains("Plan changes for Spring 2027 are open.", first.Markup);
        Assert.Empty(second.Markup.Trim());
    }

    [Fact]
    public void FacultyStaffMessageShowsItsSetting()
    {
        using var site = new Site(null);
        var cut = site.Browser.Render<FacultyStaffMessage>();
        // FacultyStaffMessage casts the setting to MarkupString, so a real p element, not escaped
        // text, is found.
        cut.WaitForAssertion(() => Assert.Contains("<p class=\"text-muted\">Faculty and staff", cut.Markup));
    }

    [Fact]
    public void HistoryShowsThePurchaseItsConfirmationAndSupport()
    {
        using var site = new Site();
        // The address is set before rendering, so the history page sees id=1 in its query string
        // from the start.
        site.Open("/marketplace/history?id=1");
        var cut = site.HistoryAfterBuying();
        cut.WaitForAssertion(() => Assert.Contains("15 Meals a Week", cut.Markup));
        Assert.Contains("0000000001", cut.Markup);
        Assert.False(cut.Find("div.alert-success").HasAttribute("hidden"));

        // The help link loads beside the history, so the button may answer only once it has come.
        Assert.True(SpinWait.SpinUntil(() =>
        {
            cut.Act("#btn_help_1", e => e.Click());
            return site.Uri == "https://support.example/help";
        }, BunitContext.DefaultWaitTimeout));
    }

    [Fact]
    public void APurchaseWithoutATermShowsWithoutTheTerm()
    {
        using var site = new Site();
        // Buy fills State directly. The history built from it, with its Term cleared, is then
        // served as the browser's stored copy under order-history.
        site.State.Buy(site.User("gburdell3"), "202702", 2);
        var cached = site.State.History(site.User("gburdell3"));
        cached[0].Term = null!;
        site.Browser.JSInterop.Setup<string>("localStorage.getItem", "order-history").SetResult(JsonSerializer.Serialize(cached));
        // Only the history URL is held back, so the stored copy has to render first. Its missing
        // term shows it was that copy, and the server's copy brings the term back.
        var gate = site.Behind(new Gate { Path = "/api/MarketPlace/PurchasedPlans" });

        var cut = site.Browser.Render<History>();
        cut.WaitForAssertion(() => Assert.Contains("15 Meals a Week", cut.Markup));
        Assert.DoesNotContain("(Spring 2027)", cut.Markup);
        gate.Opened.SetResult();
        cut.WaitForAssertion(() => Assert.Contains("(Spring 2027)", cut.Markup));
    }

    [Fact]
    public void CancelRefundsThePurchase()
    {
        using var site = new Site();
        var cut = site.HistoryAfterBuying();

        // Cancelling takes two clicks: the row's button opens the confirmation, and its primary
        // button sends the request.
        cut.Act("#btn_cancel_1", e => e.Click());
        cut.Act("#confirm-cancellation .btn-primary", e => e.Click());

        cut.WaitForAssertion(() => Assert.Contains("This plan has been refunded.", cut.Markup));
        Assert.Contains("action cancelled", cut.Markup);
        Assert.Equal(new[] { "Cancelled" }, site.Telemetry.Names);
        // MarketState.Cancel stamps RemoveDateTime. History turns that into refunds of all three
        // costs and clears IsCancelable.
        Assert.NotNull(site.State.Purchases.Single().RemoveDateTime);
    }

    [Fact]
    public void SwapNamesTheOptionAndSwaps()
    {
        using var site = new Site();
        var cut = site.HistoryAfterBuying();

        cut.Act("#btn_swap_1", e => e.Click());
        // Plan 2's SwapOptionID names Block 150. MarketState.Swap then moves the purchase to that
        // plan, ID 3.
        cut.WaitForAssertion(() => Assert.Contains("This plan can be swapped for Block 150", cut.Find("#confirm-swap").TextContent));
        cut.Act("#confirm-swap .btn-primary", e => e.Click());

        cut.WaitForAssertion(() => Assert.Contains("action swapped", cut.Markup));
        Assert.Equal(new[] { "Swapped" }, site.Telemetry.Names);
        Assert.Equal(3, site.State.Purchases.Single().MealplanID);
    }

    [Fact]
    public void ClosedPageShowsItsMessage()
    {
        using var site = new Site(null);
        var cut = site.Browser.Render<ClosedMessage>();
        cut.WaitForAssertion(() => Assert.Contains("<h3>Closed</h3><p>The marketplace is closed", cut.Markup));
    }

    [Fact]
    public void MenusShowTheLinks()
    {
        using var site = new Site();
        var desktop = site.Browser.Render<NavLinks>();
        var phone = site.Browser.Render<NavLinksMobile>();
        foreach (var menu in new IRenderedComponent<Microsoft.AspNetCore.Components.ComponentBase>[] { desktop, phone })
        {
            menu.WaitForAssertion(() => Assert.Contains("Mealplan Changes", menu.Markup));
            // Links come from settings whose code starts with LINK_, and they open in a new tab.
            Assert.Contains("<a href=\"https://dining.example/key-dates\" target=\"_blank\">Key Dates", menu.Markup);
            Assert.Contains("Meal Plan Options", menu.Markup);
            Assert.Contains("/logout", menu.Markup);
        }
        Assert.Contains("/about", phone.Markup);
        // Only the phone menu puts its logout link inside a nav-link element.
        Assert.Equal("nav-link", phone.Find("a[href='/logout']").ParentElement!.ClassName);
    }

    [Fact]
    public void ImpersonationWarningShowsForTheImpersonatingUser()
    {
        // admin1 is flagged IsImpersonating, so the claims carry isImpersonating=true. The warning
        // then names the user and their GTID.
        using var site = new Site("admin1");
        var cut = site.Browser.Render<ImpersonationWarning>();
        cut.WaitForAssertion(() => Assert.False(cut.Find("div.alert-danger").HasAttribute("hidden")));
        Assert.Contains("You are now impersonating Alex Admin (903000003).", cut.Find("div.alert-danger").TextContent);
    }

    [Fact]
    public void AboutShowsThePrivacyNotice()
    {
        using var site = new Site(null);
        var cut = site.Browser.Render<AppPrivacyNotice>();
        // There is no wait here, since the notice is present on the first render.
        Assert.Contains("<h2>Privacy Policy for Example University Meal Plan Application</h2>", cut.Markup);
    }

    [Fact]
    public async Task SignInAndSignOutGoThroughTheServer()
    {
        using var site = new Site(null);
        var mealplans = site.Browser.Services.GetRequiredService<IMealplanService>();
        // Login and Logout only navigate, to the server's sign-in page and its logout URL.
        site.Browser.Render<Login>();
        Assert.EndsWith("/api/auth/login", site.Uri);
        site.Browser.Render<Logout>();
        Assert.EndsWith("/logout", site.Uri);

        await site.Client.GetAsync("/api/auth/login?username=jdoe3");
        Assert.True(await mealplans.IsAuthenticatedAsync());
        await site.Client.GetAsync("/logout");
        Assert.False(await mealplans.IsAuthenticatedAsync());
    }

    [Fact]
    public void AnOfflineSystemLeadsToTheUnavailablePage()
    {
        using var site = new Site();
        site.State.Statuses["mealplan-db"] = "Offline";
        var cut = site.Browser.Render<MarketIndex>();
        cut.WaitForAssertion(() => Assert.EndsWith("/system-unavailable", site.Uri));
        Assert.Contains("unavailable", site.Browser.Render<SystemUnavailable>().Markup);
    }

    [Fact]
    public void CachedPlansShowFirstThenTheServersAreCached()
    {
        using var site = new Site(null);
        // The earlier visit still includes term 202705, Summer 2027. Removing it afterwards leaves
        // it in the stored copy only.
        var earlierVisit = JsonSerializer.Serialize(site.State.Plans());
        site.State.Terms.RemoveAll(t => t.TermCode == "202705");
        site.Browser.JSInterop.Setup<string>("localStorage.getItem", "available-mealplans").SetResult(earlierVisit);
        var gate = site.Behind(new Gate());

        var cut = site.Browser.Render<AvailiablePlans>();
        cut.WaitForAssertion(() => Assert.Contains("Summer 2027", cut.Markup));
        gate.Opened.SetResult();
        // Once the gate opens, the server's list, which lacks Summer 2027, replaces the cached
        // one.
        cut.WaitForAssertion(() => Assert.DoesNotContain("Summer 2027", cut.Markup));
        Assert.Contains("15 Meals a Week", cut.Markup);

        var stored = site.Browser.JSInterop.VerifyInvoke("localStorage.setItem").Arguments;
        Assert.Equal("available-mealplans", stored[0]);
        // The stored copy is the server's: exactly one term is left after 202705 was removed.
        Assert.Single(JsonSerializer.Deserialize<List<TermWithMealplan>>((string)stored[1]!)!);
    }

    [Fact]
    public async Task BuzzApiCallsAreAnswered()
    {
        using var site = new Site();
        var buzzApi = site.Browser.Services.GetRequiredService<IBuzzApiService>();
        Assert.True(await buzzApi.CheckEligibility("1000002", "202702"));
        Assert.True(await buzzApi.UpdateUser("903000002"));
        Assert.Equal("903000002", await buzzApi.GetGTIDNumber("jdoe3"));
        Assert.Equal(ServiceStatus.Healthy, await buzzApi.GetServiceStatusAsync());
        // Lists are compared item by item. Mealplan is a record, so equal values pass even though
        // GetMealplans builds new objects.
        Assert.Equal(StaticData.GetMealplans(), await buzzApi.GetOrderHistory());
        // Plan 4 is bought with no term, so Buy takes the first term offering plan 4, which is
        // 202705. With no earlier purchase the action ID is 1, serialised with a camel-case "id".
        Assert.Equal("{\"id\":1}", await buzzApi.PurchaseMealplan(4));
        Assert.Equal("202705", site.State.Purchases.Single().TermCode);
    }
}
