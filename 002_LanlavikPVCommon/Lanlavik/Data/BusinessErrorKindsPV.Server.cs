namespace Lanlavik.Data
{
    /// <summary>Error kinds of the server-side jobs of the legacy Common (part 003).</summary>
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Errors of the synchronisation jobs.</summary>
        public static partial class Sync
        {
            /// <summary>The backup of the database taken before a synchronisation failed.</summary>
            public const int Backup = 6001;
        }
    }
}
