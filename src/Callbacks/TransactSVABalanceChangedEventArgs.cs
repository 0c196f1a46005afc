using BbTsClientCore.Models.Response;

namespace EvlaLio.Client.Callbacks;

/// <summary>
/// The stored-value accounts; null when they could not be had.
/// </summary>
public class TransactSVABalanceChangedEventArgs : EventArgs
{
    public List<TransactStoredValueAccount>? transactStoredValueAccounts { get; set; }
}
