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

            /// <summary>The database of the domain asked by a synchronisation cannot be reached.</summary>
            public const int UnavailableDataBase = 6004;

            /// <summary>The database's version does not match the application's (the synchronisation's sign-in).</summary>
            public const int IncompatibleApplicationVersion = 6005;

            /// <summary>The user a synchronisation signs in as is not in the user directory.</summary>
            public const int UserNotFound = 6006;
        }
    }
}
