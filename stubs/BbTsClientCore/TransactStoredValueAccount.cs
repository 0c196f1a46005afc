// Stand-in for the Transact client library (BbTsClientCore), which is not to be had here: only the
// members the client reads.
namespace BbTsClientCore.Models.Response;

/// <summary>
/// One stored-value account of a card holder: its type (331 Dining Dollars, 11 LorneDor Funds,
/// 92 Faculty/Staff, 482 Faculty/Staff bonus) and its balance.
/// </summary>
public class TransactStoredValueAccount
{
    public int TypeId { get; set; }
    public decimal Balance { get; set; }
}
