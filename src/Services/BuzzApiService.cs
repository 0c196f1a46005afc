/*
 * Calls server endpoints over an injected HttpClient to check eligibility, update a user, buy a
 * meal plan and probe service status. It also makes one JSON POST that reads a single attribute
 * back from the response. Each method sends one request and turns the response into a bool, string
 * or enum, and the methods share nothing but the client. CheckEligibility, GetGTIDNumber and
 * GetServiceStatusAsync catch every exception and return false, null or a status value. UpdateUser
 * and PurchaseMealplan let network errors reach the caller, and order history comes from static
 * data instead of the network.
 */
using EvlaLio.Client.Interfaces;
using EvlaLio.Client.Extensions;
using Models;
using Models.API;
using Models.Database;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;

namespace EvlaLio.Client.Services;

public class BuzzApiService : IBuzzApiService
{
    private HttpClient _client;

    public BuzzApiService(HttpClient client)
    {
        this._client = client;
    }

    public async Task<bool> CheckEligibility(string pidm, string termCode)
    {
        try
        {
            // Only the exact response body true counts as eligible; any other text, including True
            // or a quoted JSON string, and any exception give false.
            return await _client.GetStringAsync("/api/BuzzApi/CheckEligibility?pidm=" + pidm + "&termCode=" + termCode) == "true";
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<bool> UpdateUser(string gtid)
    {
        // Only the status code decides the result; the body is ignored, and a network failure
        // throws instead of returning false.
        HttpResponseMessage response = await _client.GetAsync("/api/Auth/UpdateUser?gtid=" + gtid);

        if (response.IsSuccessStatusCode)
            return true;

        return false;
    }

    public async Task<string?> GetGTIDNumber(string username)
    {
        try
        {
            var body = new
            {
                username = username,
                password = "",
                treasServerAuth = "sync",
                treas_https = "info",
                collect_debug = "true",
                treas_resource = "cd151",
                attributes = "gtGtid"
            };

            var response = await _client.PostAsJsonAsync("apiv3/central.iam.gted.people/read", body);

            var json = await response.Content.ReadAsStringAsync();

            var data = json.DeserializeAnonymousType(new
            {
                api_result_data = new
                {
                    gtGtid = ""
                }
            });

            // If the parsed result or its api_result_data is null, this dereference throws and the
            // catch below returns null.
            return data!.api_result_data.gtGtid;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public async Task<List<Mealplan>> GetOrderHistory()
    {
        // Served from StaticData, not the server, wrapped in an already-completed task.
        return await Task.FromResult(StaticData.GetMealplans());
    }

    public async Task<string> PurchaseMealplan(int planID)
    {
        // The request body is an empty JSON object; only the route identifies the plan.
        var content = new StringContent("{}", Encoding.UTF8, "application/json");

        var response = await _client.PostAsync($"/api/MarketPlace/Purchase/{planID}", content);

        // Returns the response body whatever the status code, so error text and success text reach
        // the caller the same way.
        return await response.Content.ReadAsStringAsync();
    }

    public async Task<ServiceStatus> GetServiceStatusAsync()
    {
        try
        {
            ServiceStatus status = new();
            // If the body names no ServiceStatus member, TryParse sets status to the enum's zero
            // value instead of throwing.
            Enum.TryParse<ServiceStatus>(await _client.GetStringAsync($"/status/buzzapi"), out status);
            return status;
        }
        catch (TaskCanceledException) {
            // HttpClient reports a timeout as TaskCanceledException, and that case maps to
            // dbNotInitialized instead of Offline.
            return ServiceStatus.dbNotInitialized;
        }
        catch (Exception)
        {
            return ServiceStatus.Offline;
        }
    }
}
