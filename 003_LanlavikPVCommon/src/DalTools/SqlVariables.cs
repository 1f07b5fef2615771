namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>Pieces of text the DALs build their T-SQL with.</summary>
    public static class SqlVariables
    {
        /// <summary>The line break between two lines of a query.</summary>
        public const string CRLF = "\r\n";
    }
}
