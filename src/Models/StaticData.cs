using Models.Database;

namespace Models;

/// <summary>
/// Fixed meal plans, served without a call to the server.
/// </summary>
public static class StaticData
{
    public static List<Mealplan> GetMealplans() => new()
    {
        new Mealplan { ID = 1, Name = "Unlimited", MealplanCost = 2500m, DiningDollarsCost = 300m },
        new Mealplan { ID = 2, Name = "15 Meals a Week", MealplanCost = 2100m, DiningDollarsCost = 200m },
        new Mealplan { ID = 3, Name = "Block 100", MealplanCost = 1300m, BuzzCardFundsCost = 100m }
    };
}
