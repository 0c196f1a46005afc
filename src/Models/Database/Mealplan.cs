namespace Models.Database;

/// <summary>
/// A meal plan and what it costs in each of its three parts. A record, so that two copies of the
/// same plan compare equal.
/// </summary>
public record Mealplan
{
    public int ID { get; set; }
    public string Name { get; set; } = "";
    public decimal MealplanCost { get; set; }
    public decimal BuzzCardFundsCost { get; set; }
    public decimal DiningDollarsCost { get; set; }
}
