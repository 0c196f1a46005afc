/*
 * Declares the two balance lookups, each reporting to its callback: first the stored copy, then
 * the server's.
 */
using EvlaLio.Client.Callbacks;

namespace EvlaLio.Client.Interfaces;

public interface ITransactService
{
    Task GetStoredAccountBalancesFromCache(EventHandler<TransactSVABalanceChangedEventArgs> callback);
    Task GetBoardBalancesFromCache(EventHandler<TransactBoardPlanBalanceChangedEventArgs> callback);
}
