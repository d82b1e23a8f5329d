// Part of the System.Transactions stand-in (see Transaction.cs).
namespace System.Transactions
{
    public enum TransactionScopeOption
    {
        Required,
        RequiresNew,
        Suppress,
    }

    public sealed class TransactionScope : IDisposable
    {
        private readonly Transaction previous;
        private readonly Transaction transaction;
        private readonly bool owner;
        private bool complete;
        private bool disposed;

        public TransactionScope()
            : this(TransactionScopeOption.Required)
        {
        }

        public TransactionScope(TransactionScopeOption scopeOption)
        {
            previous = Transaction.Current;
            switch (scopeOption)
            {
                case TransactionScopeOption.Suppress:
                    transaction = null;
                    break;
                case TransactionScopeOption.Required when previous != null:
                    transaction = previous;
                    break;
                default:
                    transaction = new CommittableTransaction();
                    owner = true;
                    break;
            }

            Transaction.Current = transaction;
        }

        public TransactionScope(Transaction transactionToUse)
        {
            previous = Transaction.Current;
            transaction = transactionToUse;
            Transaction.Current = transaction;
        }

        public void Complete()
        {
            // A second call does nothing more in this stub, whereas the real TransactionScope
            // throws InvalidOperationException when Complete is called twice.
            complete = true;
        }

        /// <summary>
        /// A scope left without Complete rolls its transaction back, also one it joined; the scope
        /// that created the transaction commits it.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            Transaction.Current = previous;
            if (transaction == null)
            {
                return;
            }

            if (!complete)
            {
                transaction.Rollback();
            }
            else if (owner)
            {
                transaction.CommitInternal();
            }
        }
    }
}
