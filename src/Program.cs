/*
 * Builds and runs the WebAssembly client. App is mounted on the element with id app, AddServices
 * registers everything components inject, then the host runs for as long as the page is open.
 */
using BlazorApplicationInsights;
using BlazorApplicationInsights.Interfaces;
using EvlaLio.Client.Interfaces;
using EvlaLio.Client.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace EvlaLio.Client;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");
        AddServices(builder.Services, builder.HostEnvironment.BaseAddress);
        await builder.Build().RunAsync();
    }

    /// <summary>
    /// Every service the components inject, on one HttpClient that talks to the host that served
    /// the app.
    /// </summary>
    public static void AddServices(IServiceCollection services, string baseAddress)
    {
        services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(baseAddress) });
        services.AddScoped<ISecureStorageService, SecureStorageService>();
        services.AddScoped<IMealplanService, MealplanService>();
        services.AddScoped<IBuzzApiService, BuzzApiService>();
        services.AddScoped<ITokenService, TokenService>();
        services.AddScoped<ITransactService, TransactService>();
        services.AddScoped<IApplicationInsights, ApplicationInsights>();
        services.AddSingleton<AppState>();
    }
}
