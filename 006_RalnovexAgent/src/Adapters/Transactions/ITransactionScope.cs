/*
 * Disposable scope with a Complete method; instances come from ITransactionScopeFactory.
 */
using System;

namespace Ralnovex.Agent.Adapters.Transactions {
    public interface ITransactionScope : IDisposable {
        void Complete();
    }
}
