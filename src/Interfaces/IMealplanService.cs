/*
 * Declares the marketplace calls. The two FromCache methods report through a callback instead of
 * returning, so the caller may hear twice: the stored copy, then the server's. A purchase answers
 * an action ID, above zero when recorded, with a message otherwise.
 */
using EvlaLio.Client.Callbacks;
using Models.API;
using Models.Database;

namespace EvlaLio.Client.Interfaces;

public interface IMealplanService
{
    Task GetAvailableMealplansFromCache(EventHandler<TermsWithMealplanChangedEventArgs> callback);
    Task GetOrderHistoryFromCache(EventHandler<OrderHistoryChangedEventArgs> callback);
    Task<Tuple<long, string>> PurchaseMealplan(PurchasePlanRequest request);
    Task<string> CancelPlan(long actionID);
    Task<string> SwapPlan(long actionID);
    Task<GtConfigSetting?> GetConfigSettingAsync(string configCode);
    Task<List<GtConfigSetting>?> GetNavigationalLinksAsync();
    Task<bool> IsAuthenticatedAsync();
    Task<bool> IsAvailable();
    Task<bool> IsClosed();
}
