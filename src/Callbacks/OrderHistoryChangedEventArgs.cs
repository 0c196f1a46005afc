/*
 * Carries a user's purchase history to a change callback, with a WasInCache flag.
 */
using Models.API;

namespace EvlaLio.Client.Callbacks;

public class OrderHistoryChangedEventArgs : EventArgs
{
    public bool WasInCache { get; set; }
    public List<PurchasedPlanResponse> purchasedPlans { get; set; } = new();
}
