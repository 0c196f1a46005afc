/*
 * The body of a purchase: which plan, in which term.
 */
namespace Models.API;

public class PurchasePlanRequest
{
    public string TermCode { get; set; } = "";
    public int MealplanID { get; set; }
}
