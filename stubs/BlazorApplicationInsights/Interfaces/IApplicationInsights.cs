// Stand-in for the BlazorApplicationInsights telemetry library, which is not to be had here: only
// the members the client calls.
using BlazorApplicationInsights.Models;

namespace BlazorApplicationInsights.Interfaces;

public interface IApplicationInsights
{
    Task TrackEvent(EventTelemetry @event);
    Task Flush();
}
