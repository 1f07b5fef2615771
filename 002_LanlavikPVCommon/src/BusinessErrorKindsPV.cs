namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Codes of the business violations of the PV, grouped by kind of error.
    /// </summary>
    public static class BusinessErrorKindsPV
    {
        /// <summary>Errors on an entity as a whole.</summary>
        public static class EntityRef
        {
            public const int NotExistError = 1001;
            public const int LoadingError = 1002;
        }

        /// <summary>Errors on a field of an entity.</summary>
        public static class FieldRef
        {
            public const int Required = 2001;
            public const int InputFormat = 2002;
        }

        /// <summary>Errors raised by the database.</summary>
        public static class SQL
        {
            public const int FKViolation = 3001;
            public const int NobodyInserted = 3002;
            public const int NobodyDeleted = 3003;
        }

        /// <summary>Errors of business rules.</summary>
        public static class Rule
        {
            public const int EmptyResult = 4001;
            public const int HasTooManyItems = 4002;
        }
    }
}
