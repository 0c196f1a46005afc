using BlazorApplicationInsights.Interfaces;
using AngleSharp.Dom;
using BlazorApplicationInsights.Models;
using Bunit;
using EvlaLio.Client.Views.Components.MarketPlace;
using EvlaLio.Stubs.Server;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace EvlaLio.Client.Tests;

/// <summary>
/// The stand-in server hosted in the test process, and a bUnit "browser" whose services are joined
/// as Program.cs joins them, on an HttpClient that talks to that server.
/// </summary>
public sealed class Site : IDisposable
{
    private readonly string? username;
    public WebApplicationFactory<MarketState> Server { get; } = new();
    public BunitContext Browser { get; } = new();
    public HttpClient Client { get; }
    public RecordedTelemetry Telemetry { get; } = new();
    public MarketState State => Server.Services.GetRequiredService<MarketState>();
    public string Uri => Browser.Services.GetRequiredService<NavigationManager>().Uri;
    public SeedUser User(string username) => State.FindUser(username)!;
    public void Open(string address) => Browser.Services.GetRequiredService<NavigationManager>().NavigateTo(address);

    /// <summary>The history page after gburdell3 bought "15 Meals a Week" (action 1) for Spring 2027.</summary>
    public IRenderedComponent<History> HistoryAfterBuying()
    {
        State.Buy(User("gburdell3"), "202702", 2);
        return Browser.Render<History>();
    }

    /// <summary>Serves the browser through the gate instead, signed in as the same user.</summary>
    public Gate Behind(Gate gate)
    {
        var client = Server.CreateDefaultClient(gate);
        if (username != null)
            client.DefaultRequestHeaders.Add("Cookie", "user=" + username);
        Browser.Services.AddSingleton(client);
        return gate;
    }

    public Site(string? username = "gburdell3")
    {
        this.username = username;
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        Client = Server.CreateClient();
        Program.AddServices(Browser.Services, Client.BaseAddress!.ToString());
        Browser.Services.AddSingleton(Client);
        Browser.Services.AddSingleton<IApplicationInsights>(Telemetry);
        Browser.JSInterop.Mode = JSRuntimeMode.Loose;
        // The seed's deadlines are real dates; keep them ahead of the clock.
        foreach (var term in State.Terms)
        {
            term.CancelBy = DateTime.Now.AddDays(30);
            term.SwapBy = DateTime.Now.AddDays(20);
        }
        if (username != null)
            Client.GetAsync("/api/auth/login?username=" + username).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        Browser.Dispose();
        Server.Dispose();
    }
}

/// <summary>Records the telemetry events a component tracks.</summary>
public class RecordedTelemetry : IApplicationInsights
{
    public List<string> Names { get; } = new();

    public Task TrackEvent(EventTelemetry @event)
    {
        Names.Add(@event.Name);
        return Task.CompletedTask;
    }

    public Task Flush() => Task.CompletedTask;
}

/// <summary>Holds every request back, or only those to Path, until it is opened.</summary>
public class Gate : DelegatingHandler
{
    public TaskCompletionSource Opened { get; } = new();
    public string? Path { get; init; }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (Path == null || request.RequestUri!.AbsolutePath == Path)
            await Opened.Task;
        return await base.SendAsync(request, cancellationToken);
    }
}

/// <summary>The steps a user takes on a rendered component.</summary>
public static class Steps
{
    /// <summary>
    /// Waits for the element, then finds and acts on it on the renderer's dispatcher, so that a
    /// server answer being rendered meanwhile finishes first and the element's handlers are current.
    /// </summary>
    public static void Act<T>(this IRenderedComponent<T> cut, string selector, Action<IElement> act) where T : IComponent
    {
        cut.WaitForElement(selector);
        cut.InvokeAsync(() => act(cut.Find(selector))).GetAwaiter().GetResult();
    }
}
