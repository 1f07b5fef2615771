// Stand-in for Lanlavik.Data.SqlClient.DataAccessCommandBehaviors (the maker's data framework).
using System;
using System.Data;

namespace Lanlavik.Data.SqlClient
{
    /// <summary>How a command's reader behaves; the same flags as ADO.NET's <see cref="CommandBehavior"/>, to which they hand on.</summary>
    [Flags]
    public enum DataAccessCommandBehaviors
    {
        Default = CommandBehavior.Default,
        SingleResult = CommandBehavior.SingleResult,
        SchemaOnly = CommandBehavior.SchemaOnly,
        KeyInfo = CommandBehavior.KeyInfo,
        SingleRow = CommandBehavior.SingleRow,
        SequentialAccess = CommandBehavior.SequentialAccess,
        CloseConnection = CommandBehavior.CloseConnection
    }
}
