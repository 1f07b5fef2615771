// Stand-in for the maker's framework class Lanlavik.Data.TransactionScopeHelper: transaction scopes with the product's defaults.
using System;
using System.Transactions;

namespace Lanlavik.Data
{
    public static class TransactionScopeHelper
    {
        public static TransactionScope GetNewTransactionScope() => GetNewTransactionScope(TransactionScopeOption.Required);

        public static TransactionScope GetNewTransactionScope(TransactionScopeOption option)
        {
            var options = new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TransactionManager.DefaultTimeout };
            return new TransactionScope(option, options, TransactionScopeAsyncFlowOption.Enabled);
        }
    }
}
