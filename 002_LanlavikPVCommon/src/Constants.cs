namespace Lanlavik.PV.Common
{
    /// <summary>Characters the data access puts between the lines of the SQL texts it writes.</summary>
    public static class Constants
    {
        /// <summary>Line feed.</summary>
        public const string LF = "\n";
    }
}
