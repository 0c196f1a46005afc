// Stand-in for the client's server, the Transact balance system and the BuzzAPI identity service:
// their state in memory, loaded from a seed JSON file, and the rules that work on it.
using System.Text.Json;
using BbTsClientCore.Models.Response;
using Models.API;
using Models.Database;
using Action = Models.Database.Action;

namespace EvlaLio.Stubs.Server;

public record SeedPlan : Mealplan
{
    public int? SwapOptionID { get; set; }
}

public record SeedTerm : Term
{
    public DateTime CancelBy { get; set; }
    public DateTime SwapBy { get; set; }
    public List<SeedPlan> Mealplans { get; set; } = new();
}

/// <summary>A board (meal) plan on a card: Kind is "weekly", "block" or "unlimited".</summary>
public class BoardPlan
{
    public string Kind { get; set; } = "";
    public string Name { get; set; } = "";
    public int Remaining { get; set; }
}

public class SeedUser
{
    public string Username { get; set; } = "";
    public string GTID { get; set; } = "";
    public string Pidm { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public bool IsImpersonating { get; set; }
    public List<TransactStoredValueAccount> Accounts { get; set; } = new();
    public List<BoardPlan> BoardPlans { get; set; } = new();
}

public class Purchase
{
    public long ID { get; set; }
    public string Username { get; set; } = "";
    public string TermCode { get; set; } = "";
    public int MealplanID { get; set; }
    public DateTime PurchaseDateTime { get; set; }
    public DateTime? RemoveDateTime { get; set; }
}

public class MarketState
{
    public Dictionary<string, string> Statuses { get; set; } = new();
    public List<GtConfigSetting> Settings { get; set; } = new();
    public List<SeedTerm> Terms { get; set; } = new();
    public List<SeedUser> Users { get; set; } = new();
    public List<Purchase> Purchases { get; set; } = new();

    public static MarketState Load(string path) =>
        JsonSerializer.Deserialize<MarketState>(File.ReadAllText(path))!;

    public SeedUser? FindUser(string? username) => Users.FirstOrDefault(u => u.Username == username);

    public List<TermWithMealplan> Plans() =>
        Terms.Select(t => new TermWithMealplan { Term = t, Mealplans = new List<Mealplan>(t.Mealplans) }).ToList();

    /// <summary>Records a purchase and answers its action, or answers the reason it can't be made.</summary>
    public (Action? action, string error) Buy(SeedUser user, string? termCode, int mealplanID)
    {
        var term = Terms.FirstOrDefault(t => termCode == null ? t.Mealplans.Any(m => m.ID == mealplanID) : t.TermCode == termCode);
        if (term == null)
            return (null, termCode == null ? $"Unknown meal plan {mealplanID}." : $"Unknown term {termCode}.");
        if (!term.Mealplans.Any(m => m.ID == mealplanID))
            return (null, $"Unknown meal plan {mealplanID} for {term.TermName}.");

        lock (Purchases)
        {
            var purchase = new Purchase
            {
                ID = Purchases.Select(p => p.ID).DefaultIfEmpty(0).Max() + 1,
                Username = user.Username,
                TermCode = term.TermCode,
                MealplanID = mealplanID,
                PurchaseDateTime = DateTime.Now
            };
            Purchases.Add(purchase);
            return (new Action { ID = purchase.ID }, "");
        }
    }

    /// <summary>The user's purchases, newest first, with what each costs, refunds and still allows.</summary>
    public List<PurchasedPlanResponse> History(SeedUser user)
    {
        var now = DateTime.Now;
        return Purchases.Where(p => p.Username == user.Username).OrderByDescending(p => p.ID).Select(p =>
        {
            var term = Terms.First(t => t.TermCode == p.TermCode);
            var plan = term.Mealplans.First(m => m.ID == p.MealplanID);
            var swapOption = term.Mealplans.FirstOrDefault(m => m.ID == plan.SwapOptionID);
            var removed = p.RemoveDateTime.HasValue;
            return new PurchasedPlanResponse
            {
                ActionID = p.ID,
                PurchaseDateTime = p.PurchaseDateTime,
                RemoveDateTime = p.RemoveDateTime,
                IsRemoved = removed,
                Mealplan = plan,
                Term = term,
                TotalCost = plan.MealplanCost + plan.BuzzCardFundsCost + plan.DiningDollarsCost,
                MealplanCost = plan.MealplanCost,
                MealplanCostRefund = removed ? plan.MealplanCost : null,
                BuzzCardFundsCost = plan.BuzzCardFundsCost,
                BuzzCardFundsCostRefund = removed ? plan.BuzzCardFundsCost : null,
                DiningDollarsCost = plan.DiningDollarsCost,
                DiningDollarsCostRefund = removed ? plan.DiningDollarsCost : null,
                IsCancelable = !removed && now <= term.CancelBy,
                CancelBy = term.CancelBy,
                IsSwappable = !removed && swapOption != null && now <= term.SwapBy,
                SwapBy = term.SwapBy,
                SwappableWithOption = swapOption
            };
        }).ToList();
    }

    /// <summary>Refunds a purchase; answers null when done, else why not.</summary>
    public string? Cancel(SeedUser user, long actionID)
    {
        var purchase = Purchases.FirstOrDefault(p => p.ID == actionID && p.Username == user.Username);
        if (purchase == null)
            return $"No purchase {actionID}.";
        if (purchase.RemoveDateTime.HasValue)
            return "This purchase is already cancelled.";
        if (DateTime.Now > Terms.First(t => t.TermCode == purchase.TermCode).CancelBy)
            return "The cancellation deadline has passed.";

        purchase.RemoveDateTime = DateTime.Now;
        return null;
    }

    /// <summary>Swaps a purchase for its plan's swap option; answers null when done, else why not.</summary>
    public string? Swap(SeedUser user, long actionID)
    {
        var purchase = Purchases.FirstOrDefault(p => p.ID == actionID && p.Username == user.Username);
        if (purchase == null)
            return $"No purchase {actionID}.";
        if (purchase.RemoveDateTime.HasValue)
            return "A cancelled purchase cannot be swapped.";
        var term = Terms.First(t => t.TermCode == purchase.TermCode);
        var swapOptionID = term.Mealplans.First(m => m.ID == purchase.MealplanID).SwapOptionID;
        if (swapOptionID == null)
            return "This plan has no swap option.";
        if (DateTime.Now > term.SwapBy)
            return "The swap deadline has passed.";

        purchase.MealplanID = swapOptionID.Value;
        return null;
    }

    /// <summary>The meals left on the user's board plans; a user without a GTID has no card.</summary>
    public BoardBalancesByGTIDResponse BoardBalances(SeedUser user)
    {
        if (string.IsNullOrEmpty(user.GTID))
            return new BoardBalancesByGTIDResponse { HasError = true, ErrorMessage = "No card holder with this GTID." };

        var weekly = user.BoardPlans.Where(p => p.Kind == "weekly").ToList();
        var block = user.BoardPlans.Where(p => p.Kind == "block").ToList();
        var unlimited = user.BoardPlans.FirstOrDefault(p => p.Kind == "unlimited");
        return new BoardBalancesByGTIDResponse
        {
            HasWeekly = weekly.Any(),
            WeeklyRemaining = weekly.Sum(p => p.Remaining),
            HasBlock = block.Any(),
            BlockRemaining = block.Sum(p => p.Remaining),
            HasUnlimited = unlimited != null,
            UnlimitedPlanName = unlimited?.Name ?? ""
        };
    }
}
