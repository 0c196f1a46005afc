// Stand-in for the BlazorApplicationInsights telemetry library, which is not to be had here: no
// telemetry service is called; every tracked event is written to the log (the console).
using System.Text.Json;
using BlazorApplicationInsights.Interfaces;
using BlazorApplicationInsights.Models;

namespace BlazorApplicationInsights;

public class ApplicationInsights : IApplicationInsights
{
    public Task TrackEvent(EventTelemetry @event)
    {
        Console.WriteLine($"Telemetry event {@event.Name} {JsonSerializer.Serialize(@event.Properties)}");
        return Task.CompletedTask;
    }

    public Task Flush() => Task.CompletedTask;
}
