using Bunit;
using EvlaLio.Client.Components;
using Xunit;

namespace EvlaLio.Client.Tests;

/// <summary>One short test a job (J1 to J17 of the plan), through the real components and services.</summary>
public class JobTests
{
    [Fact]
    public void J01_HomeScreenShowsTheWelcomeSetting()
    {
        using var site = new Site(null);
        var cut = site.Browser.Render<HomeScreenWelcome>();
        cut.WaitForAssertion(() => Assert.Contains("<h2>Welcome to Meal Plans</h2>", cut.Markup));
    }
}
