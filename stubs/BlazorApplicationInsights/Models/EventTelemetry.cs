// Stand-in for the BlazorApplicationInsights telemetry library, which is not to be had here.
namespace BlazorApplicationInsights.Models;

public class EventTelemetry
{
    public string Name { get; set; } = "";
    public Dictionary<string, object>? Properties { get; set; }
}
