namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The ids of the SQL session and transaction a synchronisation runs in, loaded for its logs.</summary>
    public class SQLInfos
    {
        /// <summary>The SQL Server session (@@SPID).</summary>
        public short SessionId { get; set; }

        /// <summary>The current transaction (CURRENT_TRANSACTION_ID()).</summary>
        public long TransactionId { get; set; }
    }
}
