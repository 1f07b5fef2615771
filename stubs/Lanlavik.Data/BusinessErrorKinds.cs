// Stand-in for the maker's framework constants Lanlavik.Data.BusinessErrorKinds: the kinds (codes) of business errors a
// BusinessResult carries, grouped by family. The values are the stand-in's own; only their distinctness matters to callers.
namespace Lanlavik.Data
{
    public static class BusinessErrorKinds
    {
        /// <summary>A value left empty.</summary>
        public const int Empty = 100;

        public static class Rule
        {
            public const int InvalidLength = 1001;
            public const int RuleBase = 1000;
            public const int InvalidNumber = 1002;
        }

        public static class FieldRef
        {
            public const int FieldRefBase = 4000;
            public const int Required = 4001;
            public const int InputFormat = 4002;
            public const int DateToDate = 4003;
            public const int Unicity = 4004;
        }

        public static class Lookup
        {
            public const int LookupBase = 5000;

            /// <summary>A lookup list holds more items than it may show: only the first are loaded.</summary>
            public const int HasTooManyItems = 5001;
        }

        public static class Message
        {
            public const int MessageVoid = 6000;

            /// <summary>A call to a web service failed (no token or key, an error answer, a network failure).</summary>
            public const int SendMessageWSError = 6001;
        }

        public static class EntityRef
        {
            public const int EntityRefBase = 2001;
        }

        public static class DatabaseRef
        {
            public const int PrimaryKeyError = 3001;

            /// <summary>A SQL statement failed to run.</summary>
            public const int SqlExecutionError = 3002;

            /// <summary>The database server could not be reached (network, server down, time-out).</summary>
            public const int ServerUnreachable = 3003;

            /// <summary>The server refused the login.</summary>
            public const int LoginFailed = 3004;

            /// <summary>The database could not be opened (missing, offline or not granted).</summary>
            public const int DatabaseUnavailable = 3005;

            /// <summary>A statement ran past its time-out.</summary>
            public const int Timeout = 3006;
        }

        /// <summary>An error of the application's own rules.</summary>
        public const int ApplicationBase = 7000;
    }
}
