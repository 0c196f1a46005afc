/*
 * Stores JSON-serialized values in the browser's localStorage through JS interop, offering typed
 * get, set, remove and clear by key. SetItemAsync writes a null value as an empty string, and
 * GetItemAsync turns an empty or missing entry back into default(T), so null round-trips.
 * MealplanService uses it to cache plan lists.
 */
using EvlaLio.Client.Interfaces;
using Microsoft.JSInterop;
using System.Text.Json;

namespace EvlaLio.Client.Services;

public class SecureStorageService : ISecureStorageService
{
    /// <summary>
    /// Each method throws before calling into JavaScript if this is null.
    /// </summary>
    private IJSRuntime? _jsRuntime;

    public SecureStorageService(IJSRuntime jSRuntime)
    {
        _jsRuntime = jSRuntime;
    }

    /// <summary>
    /// A missing key or a stored null value yields default(T), so reference types come back null.
    /// </summary>
    public async Task<T> GetItemAsync<T>(string key)
    {
        if (_jsRuntime == null)
            throw new Exception("Javascript Runtime was not initialized.");

        var rawValue = await _jsRuntime.InvokeAsync<string>($"localStorage.getItem", new object?[] { key });

        // A stored empty string is a stored null value (see SetItemAsync).
        if (string.IsNullOrEmpty(rawValue))
            return default(T);

        // Throws JsonException if the stored text is not valid JSON for T.
        return JsonSerializer.Deserialize<T>(rawValue);
    }

    public async Task RemoveItemAsync(string key)
    {
        if (_jsRuntime == null)
            throw new Exception("Javascript Runtime was not initialized.");

        await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", new object?[] { key });
    }

    public async Task SetItemAsync<T>(string key, T value)
    {
        if (_jsRuntime == null)
            throw new Exception("Javascript Runtime was not initialized.");

#nullable enable
        string? rawValue = null;

        if (value != null)
            rawValue = JsonSerializer.Serialize(value);
#nullable disable

        await _jsRuntime.InvokeVoidAsync("localStorage.setItem", new object?[] { key, rawValue ?? "" });
    }

    public async Task ClearAsync()
    {
        if (_jsRuntime == null)
            throw new Exception("Javascript Runtime was not initialized.");

        // Removes every key in this origin's localStorage, including the order-history and
        // available-mealplans cache entries.
        await _jsRuntime.InvokeVoidAsync("localStorage.clear", Array.Empty<object?>());
    }
}
