using BbTsClientCore.Models.Response;

namespace EvlaLio.Client.Callbacks;

/// <summary>
/// The board (meal) balances; null when they could not be had.
/// </summary>
public class TransactBoardPlanBalanceChangedEventArgs : EventArgs
{
    public BoardBalancesByGTIDResponse? boardBalancesByGTIDResponse { get; set; }
}
