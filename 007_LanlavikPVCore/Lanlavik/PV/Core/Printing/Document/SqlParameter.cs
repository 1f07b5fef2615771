namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>How the document category rules name the parameters of their queries: the prefix put before the
    /// name (@Name, @DomainId).</summary>
    /// <remarks>Internal to the namespace, where no file uses the SqlClient parameter type by its short name.</remarks>
    internal static class SqlParameter
    {
        public const string Prefix = "@";
    }
}
