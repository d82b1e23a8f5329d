/*
 * Creates an ITransactionScope for a given TransactionScopeOption, such as Required or
 * RequiresNew.
 */
using System.Transactions;

namespace Ralnovex.Agent.Adapters.Transactions {
    public interface ITransactionScopeFactory {
        ITransactionScope Create(TransactionScopeOption scopeOption);
    }
}
