using System.Web;
using Microsoft.AspNetCore.Components;

namespace EvlaLio.Client.Extensions;

public static class NavigationManagerExtensions
{
    /// <summary>
    /// The value of one query-string key of the current address, or null when it is absent.
    /// </summary>
    public static string? QueryString(this NavigationManager navigationManager, string key)
    {
        return HttpUtility.ParseQueryString(new Uri(navigationManager.Uri).Query)[key];
    }
}
