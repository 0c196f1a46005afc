using Models.Database;

namespace Models.API;

/// <summary>
/// A term and the plans on sale for it.
/// </summary>
public class TermWithMealplan
{
    public Term Term { get; set; } = new();
    public List<Mealplan> Mealplans { get; set; } = new();
}
