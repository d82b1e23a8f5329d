// Part of the System.Transactions stand-in (see Transaction.cs). There is no distributed
// transaction coordinator here, so a transaction has no DTC form: callers that pass one to a queue
// move then move the message on its own, outside the transaction.
using System.Runtime.InteropServices;

namespace System.Transactions
{
    [ComImport]
    [Guid("0FB15084-AF41-11CE-BD2B-204C4F4F5020")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDtcTransaction
    {
        void Commit(int retaining, [MarshalAs(UnmanagedType.I4)] int commitType, int reserved);

        void Abort(IntPtr reason, int retaining, int async);

        void GetTransactionInfo(IntPtr transactionInformation);
    }

    public static class TransactionInterop
    {
        public static IDtcTransaction GetDtcTransaction(Transaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            return null;
        }
    }
}
