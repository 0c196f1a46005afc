/*
 * Fetches a user's stored-value accounts and board balances through one generic helper that serves
 * the locally stored copy first and the server's after. Each public method binds its own storage
 * key, URL and event-args type to that helper, so its callback can fire twice, once from storage
 * and once from the server.
 */
using BbTsClientCore.Models.Response;
using EvlaLio.Client.Callbacks;
using EvlaLio.Client.Interfaces;
using System.Net.Http.Json;

namespace EvlaLio.Client.Services;

public class TransactService : ITransactService
{
    private HttpClient _client;
    private ISecureStorageService? _localStorageService;

    public TransactService(HttpClient client, ISecureStorageService localStorageService)
    {
        this._client = client;
        this._localStorageService = localStorageService;
    }

    public Task GetStoredAccountBalancesFromCache(EventHandler<TransactSVABalanceChangedEventArgs> callback)
    {
        return GetFromCache<List<TransactStoredValueAccount>>("stored-value-accounts", "/api/Transact/StoredValueAccounts",
            accounts => callback.Invoke(this, new TransactSVABalanceChangedEventArgs() { transactStoredValueAccounts = accounts }));
    }

    public Task GetBoardBalancesFromCache(EventHandler<TransactBoardPlanBalanceChangedEventArgs> callback)
    {
        return GetFromCache<BoardBalancesByGTIDResponse>("board-balances", "/api/Transact/BoardBalances",
            balances => callback.Invoke(this, new TransactBoardPlanBalanceChangedEventArgs() { boardBalancesByGTIDResponse = balances }));
    }

    /// <summary>
    /// As MealplanService does with the plans: the cached value first, if any, then the server's,
    /// which replaces the cache. A failed request hands on null, unless a cached value was shown.
    /// </summary>
    private async Task GetFromCache<T>(string key, string url, Action<T?> callback) where T : class
    {
        T? cachedData = null;
        if (_localStorageService != null)
        {
            cachedData = await _localStorageService.GetItemAsync<T>(key);

            if (cachedData != null)
                callback.Invoke(cachedData);
        }

        T? serverData = null;
        try
        {
            // GetFromJsonAsync throws on a non-success status, a network failure or bad JSON.
            // Every such failure leaves serverData null.
            serverData = await _client.GetFromJsonAsync<T>(url);
        }
        catch (Exception)
        {
        }

        // Only a fresh server value is written, so a failed request never clears the stored copy.
        if (serverData != null && _localStorageService != null)
            await _localStorageService.SetItemAsync(key, serverData);

        // Three cases. A server value always reaches the callback, so a cached caller hears twice.
        // No value from either side hands on null, so the caller can stop waiting. A failure after
        // a cached value adds no second call, and the cached value stays on screen.
        if (serverData != null || cachedData == null)
            callback.Invoke(serverData);
    }
}
