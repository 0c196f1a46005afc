/*
 * Declares the client's BuzzApi calls: eligibility by pidm and term, GTID lookup and update,
 * history, purchase by plan ID and status.
 */
using Models.API;
using Models.Database;

namespace EvlaLio.Client.Interfaces;

public interface IBuzzApiService
{
    Task<bool> CheckEligibility(string pidm, string termCode);
    Task<bool> UpdateUser(string gtid);
    Task<string?> GetGTIDNumber(string username);
    Task<List<Mealplan>> GetOrderHistory();
    Task<string> PurchaseMealplan(int planID);
    Task<ServiceStatus> GetServiceStatusAsync();
}
