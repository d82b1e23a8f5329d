// Stand-in for System.Transactions (Mono's TransactionInterop.GetDtcTransaction throws
// NotImplementedException, and there is no DTC on Linux). A transaction lives in one process:
// TransactionScope creates or joins the thread's ambient Transaction, resources join it with
// EnlistVolatile, and it commits (two phases) or rolls back when its scope is disposed.
using System.Collections.Generic;

namespace System.Transactions
{
    public enum TransactionStatus
    {
        Active,
        Committed,
        Aborted,
        InDoubt,
    }

    public enum IsolationLevel
    {
        Serializable,
        RepeatableRead,
        ReadCommitted,
        ReadUncommitted,
        Snapshot,
        Chaos,
        Unspecified,
    }

    [Flags]
    public enum EnlistmentOptions
    {
        None = 0,
        EnlistDuringPrepareRequired = 1,
    }

    public interface IEnlistmentNotification
    {
        void Prepare(PreparingEnlistment preparingEnlistment);

        void Commit(Enlistment enlistment);

        void Rollback(Enlistment enlistment);

        /// <summary>
        /// This stub never calls InDoubt and never sets the InDoubt status.
        /// </summary>
        void InDoubt(Enlistment enlistment);
    }

    public class Enlistment
    {
        internal Enlistment()
        {
        }

        /// <summary>
        /// Does nothing in this stub, whereas the real Done tells the transaction manager that this
        /// participant has finished, so it gets no further notifications.
        /// </summary>
        public void Done()
        {
        }
    }

    public class PreparingEnlistment : Enlistment
    {
        internal bool IsPrepared { get; private set; }

        internal Exception RollbackReason { get; private set; }

        internal PreparingEnlistment()
        {
        }

        public void Prepared()
        {
            IsPrepared = true;
        }

        public void ForceRollback()
        {
            ForceRollback(null);
        }

        public void ForceRollback(Exception e)
        {
            IsPrepared = false;
            RollbackReason = e ?? new TransactionAbortedException();
        }
    }

    public class TransactionException : SystemException
    {
        public TransactionException()
        {
        }

        public TransactionException(string message)
            : base(message)
        {
        }

        public TransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class TransactionAbortedException : TransactionException
    {
        public TransactionAbortedException()
            : base("The transaction has aborted.")
        {
        }

        public TransactionAbortedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class Transaction : IDisposable
    {
        [ThreadStatic]
        private static Transaction current;

        private readonly List<IEnlistmentNotification> enlistments = new List<IEnlistmentNotification>();

        internal Transaction()
        {
        }

        public static Transaction Current
        {
            get { return current; }
            set { current = value; }
        }

        /// <summary>
        /// Always Serializable in this stub, whereas the real property gives the level the
        /// transaction was created with (Serializable by default).
        /// </summary>
        public IsolationLevel IsolationLevel => IsolationLevel.Serializable;

        public static bool operator ==(Transaction x, Transaction y)
        {
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Transaction x, Transaction y)
        {
            return !ReferenceEquals(x, y);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal TransactionStatus Status { get; private set; }

        /// <summary>
        /// This stub ignores enlistmentOptions, so EnlistDuringPrepareRequired has no effect; the
        /// real method uses it to allow further enlistment while the transaction prepares.
        /// </summary>
        public Enlistment EnlistVolatile(IEnlistmentNotification enlistmentNotification, EnlistmentOptions enlistmentOptions)
        {
            if (enlistmentNotification == null)
            {
                throw new ArgumentNullException(nameof(enlistmentNotification));
            }

            if (Status != TransactionStatus.Active)
            {
                throw new TransactionException("The transaction is no longer active.");
            }

            enlistments.Add(enlistmentNotification);
            return new Enlistment();
        }

        public void Rollback()
        {
            if (Status != TransactionStatus.Active)
            {
                return;
            }

            Status = TransactionStatus.Aborted;
            foreach (var enlistment in enlistments)
            {
                enlistment.Rollback(new Enlistment());
            }
        }

        /// <summary>
        /// Asks every resource to prepare; commits them all if each did, else rolls all back and
        /// throws TransactionAbortedException.
        /// </summary>
        internal void CommitInternal()
        {
            if (Status == TransactionStatus.Aborted)
            {
                throw new TransactionAbortedException();
            }

            foreach (var enlistment in enlistments)
            {
                var preparing = new PreparingEnlistment();
                try
                {
                    enlistment.Prepare(preparing);
                }
                catch (Exception ex)
                {
                    preparing.ForceRollback(ex);
                }

                if (!preparing.IsPrepared)
                {
                    Rollback();
                    throw new TransactionAbortedException("The transaction has aborted.", preparing.RollbackReason);
                }
            }

            Status = TransactionStatus.Committed;
            foreach (var enlistment in enlistments)
            {
                enlistment.Commit(new Enlistment());
            }
        }

        public void Dispose()
        {
            Rollback();
        }
    }

    public sealed class CommittableTransaction : Transaction
    {
        public void Commit()
        {
            CommitInternal();
        }
    }
}
