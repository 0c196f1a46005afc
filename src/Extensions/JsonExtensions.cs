using System.Text.Json;

namespace EvlaLio.Client.Extensions;

public static class JsonExtensions
{
    /// <summary>
    /// Reads JSON into the type of the template, which may be anonymous; the template's values are
    /// not used.
    /// </summary>
    public static T? DeserializeAnonymousType<T>(this string json, T template)
    {
        return JsonSerializer.Deserialize<T>(json);
    }
}
