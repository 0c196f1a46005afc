/*
 * Client for the meal-plan marketplace: it lists plans, reads order history, buys, cancels and
 * swaps plans, reads configuration settings and probes service status over an injected HttpClient.
 * The two FromCache methods read cache first and then the network through ISecureStorageService.
 * They pass any stored list to the callback, fetch from the server, write the fresh list back
 * under the same key and may invoke the callback again. IsAvailable and IsClosed build on
 * GetServiceStatusAsync and GetConfigSettingAsync to gate the marketplace. Error handling differs
 * by method: some swallow exceptions and return an empty list, null or a status value, while
 * others let exceptions reach the caller.
 */
using EvlaLio.Client.Callbacks;
using EvlaLio.Client.Interfaces;
using Models.API;
using Models.Database;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Action = Models.Database.Action;

namespace EvlaLio.Client.Services;

public class MealplanService : IMealplanService
{
    private HttpClient _client;
    /// <summary>
    /// When null, the cache methods skip reading and writing storage and only make the network
    /// call.
    /// </summary>
    private ISecureStorageService? _localStorageService;

    public MealplanService(HttpClient client, ISecureStorageService localStorageService)
    {
        this._client = client;
        this._localStorageService = localStorageService;
    }

    public async Task<List<TermWithMealplan>> GetAvailableMealplans()
    {
        try
        {
            // GetFromJsonAsync returns null for a JSON null body, so the result can be null
            // despite the return type; any exception yields an empty list instead.
            return await _client.GetFromJsonAsync<List<TermWithMealplan>>("/api/MarketPlace/Plans");
        }
        catch (Exception)
        {
            return new List<TermWithMealplan>();
        }
    }

    /// <summary>
    /// The callback can run twice, first with the cached list and then with the server list, and
    /// WasInCache is true on both calls when a cached list existed. A null server response leaves
    /// the cache unchanged and skips the second call, while a network error propagates after the
    /// cached callback has already run.
    /// </summary>
    public async Task GetAvailableMealplansFromCache(EventHandler<TermsWithMealplanChangedEventArgs> callback)
    {
        bool isInCache = false;

        #region GET CACHED DATA IF EXISTS
        List<TermWithMealplan>? getCachedData = null;
        if (_localStorageService != null)
        {
            getCachedData = await _localStorageService.GetItemAsync<List<TermWithMealplan>>("available-mealplans");

            if (getCachedData != null)
            {
                isInCache = true;

                // CALL FROM CACHED DATA
                callback.Invoke(this, new TermsWithMealplanChangedEventArgs() { 
                    WasInCache = isInCache, 
                    termsWithMealplans = getCachedData  
                });
            }
        }
        #endregion

        var availableMealplans = await _client.GetFromJsonAsync<List<TermWithMealplan>>("/api/MarketPlace/Plans");

        if (availableMealplans != null)
        {
            if (_localStorageService != null)
                await _localStorageService.SetItemAsync<List<TermWithMealplan>>("available-mealplans", availableMealplans);

            callback.Invoke(this, new TermsWithMealplanChangedEventArgs()
            {
                WasInCache = isInCache,
                termsWithMealplans = availableMealplans
            });
        }
    }

    public async Task<List<PurchasedPlanResponse>> GetOrderHistory()
    {
        // Unlike GetAvailableMealplans, errors propagate here and a JSON null body returns null.
        return await _client.GetFromJsonAsync<List<PurchasedPlanResponse>>("/api/MarketPlace/PurchasedPlans");
    }

    /// <summary>
    /// Works like GetAvailableMealplansFromCache, but the cache write and second callback happen
    /// only when nothing was cached or the server list differs from the cached one.
    /// </summary>
    public async Task GetOrderHistoryFromCache(EventHandler<OrderHistoryChangedEventArgs> callback)
    {
        bool isInCache = false;
        List<PurchasedPlanResponse>? cachedPurchasedPlanResponse = null;
        #region GET CACHED DATA IF EXISTS
        if (_localStorageService != null)
        {
            cachedPurchasedPlanResponse = await _localStorageService.GetItemAsync<List<PurchasedPlanResponse>>("order-history");

            if (cachedPurchasedPlanResponse != null)
            {
                isInCache = true;

                // CALL FROM CACHED DATA
                callback.Invoke(this, new OrderHistoryChangedEventArgs()
                {
                    WasInCache = isInCache,
                    purchasedPlans = cachedPurchasedPlanResponse
                });
            }
        }
        #endregion

        var purchasedPlanResponse = await _client.GetFromJsonAsync<List<PurchasedPlanResponse>>("/api/MarketPlace/PurchasedPlans");

        if (purchasedPlanResponse != null)
        {
            #region check if there is new data or if it was not in cache
            // Except compares by the element type's equality; PurchasedPlanResponse is a record, so
            // that compares values. Except also ignores duplicates and order, so lists differing
            // only in those count as equal.
            if (
                cachedPurchasedPlanResponse == null || 
                (cachedPurchasedPlanResponse != null && purchasedPlanResponse.Except(cachedPurchasedPlanResponse).Any()) || 
                (cachedPurchasedPlanResponse != null && cachedPurchasedPlanResponse.Except(purchasedPlanResponse).Any())
                )
            {
                // Example: cached [A, B] and fresh [A, B, C] give fresh.Except(cached) = [C], so
                // the cache is rewritten and the callback gets the fresh list; when nothing was
                // cached, both logged booleans are false.
                Console.WriteLine($"Source Data has changed or was not present in cache! {cachedPurchasedPlanResponse != null && purchasedPlanResponse.Except(cachedPurchasedPlanResponse).Any()},{cachedPurchasedPlanResponse != null && cachedPurchasedPlanResponse.Except(purchasedPlanResponse).Any()}");

                if (_localStorageService != null)
                    await _localStorageService.SetItemAsync<List<PurchasedPlanResponse>>("order-history", purchasedPlanResponse);

                callback.Invoke(this, new OrderHistoryChangedEventArgs()
                {
                    WasInCache = isInCache,
                    purchasedPlans = purchasedPlanResponse
                });
            }
            #endregion
        }
    }

    /// <summary>
    /// On success returns the created Action's ID and the reason phrase; on failure returns ID 0
    /// with the response body as the message, so an ID of 0 marks failure.
    /// </summary>
    public async Task<Tuple<long, string>> PurchaseMealplan(PurchasePlanRequest request)
    {
        var content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");

        var response = await _client.PostAsync("/api/MarketPlace/Purchase", content);

        if (response.IsSuccessStatusCode)
            return Tuple.Create((await response.Content.ReadFromJsonAsync<Action>())!.ID, response.ReasonPhrase ?? "");


        var errorMessage = await response.Content.ReadAsStringAsync();

        return Tuple.Create(0L, errorMessage ?? "");
    }

    public async Task<string> CancelPlan(long actionID)
    {
        // Returns the body for any status code; a non-success response is not raised as an error.
        var response = await _client.DeleteAsync($"/api/MarketPlace/Cancel/{actionID}");

        return await response.Content.ReadAsStringAsync();
    }

    public async Task<GtConfigSetting?> GetConfigSettingAsync(string configCode)
    {
        GtConfigSetting? setting = null;

        try
        {
            // configCode is appended to the path as given; any failure, including a non-success
            // status or bad JSON, leaves setting null.
            setting = await _client.GetFromJsonAsync<GtConfigSetting>("/api/Configuration/" + configCode);
        }
        catch (Exception) {
        }

        return setting;
    }

    public async Task<List<GtConfigSetting>?> GetNavigationalLinksAsync()
    {
        List<GtConfigSetting>? gtConfigSettings = null;

        try
        {
            // Any failure returns null, not an empty list.
            gtConfigSettings = await _client.GetFromJsonAsync<List<GtConfigSetting>>("/api/Configuration/links");
        }
        catch (Exception)
        {
        }

        return gtConfigSettings;
    }

    public async Task<bool> IsAuthenticatedAsync()
    {
        // Only the status code is checked; a network error throws instead of returning false.
        var response = await _client.GetAsync("/api/auth");

        if (response != null && response.IsSuccessStatusCode)
            return true;

        return false;
    }

    public async Task<string> SwapPlan(long actionID)
    {
        // PUT with no body: the action ID in the route selects the plan, and the body is returned
        // whatever the status.
        var response = await _client.PutAsync($"/api/MarketPlace/Swap/{actionID}", null);

        return await response.Content.ReadAsStringAsync();
    }

    public async Task<ServiceStatus> GetServiceStatusAsync()
    {
        try
        {
            ServiceStatus status = new();
            // Same mapping as BuzzApiService.GetServiceStatusAsync, but against the mealplan-db
            // status endpoint.
            Enum.TryParse<ServiceStatus>(await _client.GetStringAsync($"/status/mealplan-db"), out status);
            return status;
        }
        catch (TaskCanceledException)
        {
            return ServiceStatus.dbNotInitialized;
        }
        catch (Exception)
        {
            return ServiceStatus.Offline;
        }
    }

    public async Task<bool> IsAvailable()
    {
        var status = await GetServiceStatusAsync();

        // dbCorrupted still counts as available; Offline and dbNotInitialized do not.
        if (status == ServiceStatus.Healthy || status == ServiceStatus.dbCorrupted)
            return true;

        return false;
    }

    public async Task<bool> IsClosed()
    {
        var setting = await GetConfigSettingAsync("IS_MARKETPLACE_CLOSED");

        if (setting != null)
        {
            try
            {
                // bool.Parse accepts true or false in any letter case with surrounding whitespace;
                // anything else, such as 1, throws and falls to the closed default.
                return bool.Parse(setting.Value);
            }
            catch (Exception)
            {
                return true; // by default service is closed if the key is unreachable
            }
        }

        return true; // by default service is closed if the key is unreachable
    }   
}
