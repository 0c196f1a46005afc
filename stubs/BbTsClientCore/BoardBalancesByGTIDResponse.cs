// Stand-in for the Transact client library (BbTsClientCore), which is not to be had here: only the
// members the client reads.
namespace BbTsClientCore.Models.Response;

/// <summary>
/// A card holder's board (meal) balances, looked up by GTID.
/// </summary>
public class BoardBalancesByGTIDResponse
{
    public bool HasError { get; set; }
    public string ErrorMessage { get; set; } = "";
    public bool HasUnlimited { get; set; }
    public string UnlimitedPlanName { get; set; } = "";
    public bool HasWeekly { get; set; }
    public int WeeklyRemaining { get; set; }
    public bool HasBlock { get; set; }
    public int BlockRemaining { get; set; }
}
