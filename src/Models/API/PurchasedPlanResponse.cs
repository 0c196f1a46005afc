using Models.Database;

namespace Models.API;

/// <summary>
/// One purchase in the signed-in user's history, with its costs, refunds and what may still be done
/// with it. A record, so that a cached copy and a fresh one compare equal when nothing changed.
/// </summary>
public record PurchasedPlanResponse
{
    public long? ActionID { get; set; }
    public DateTime? PurchaseDateTime { get; set; }
    public DateTime? RemoveDateTime { get; set; }
    public bool IsRemoved { get; set; }
    public Mealplan Mealplan { get; set; } = new();
    public Term Term { get; set; } = new();
    public decimal? TotalCost { get; set; }
    public decimal? MealplanCost { get; set; }
    public decimal? MealplanCostRefund { get; set; }
    public decimal? BuzzCardFundsCost { get; set; }
    public decimal? BuzzCardFundsCostRefund { get; set; }
    public decimal? DiningDollarsCost { get; set; }
    public decimal? DiningDollarsCostRefund { get; set; }
    public bool IsCancelable { get; set; }
    public DateTime? CancelBy { get; set; }
    public bool IsSwappable { get; set; }
    public DateTime? SwapBy { get; set; }
    public Mealplan? SwappableWithOption { get; set; }
}
