namespace Lanlavik.Data
{
    /// <summary>
    /// Error kinds of this product's business violations, grouped by what they are about. The code
    /// names it in the framework's Lanlavik.Data namespace, beside the framework's own error kinds.
    /// </summary>
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Errors on an entity as a whole.</summary>
        public static class EntityRef
        {
            public const int EntityRefBase = 1000;
            public const int NotExistError = 1001;
            public const int LoadingError = 1002;
            public const int SavingError = 1003;

            /// <summary>The entity is still used by others, so it cannot be deleted.</summary>
            public const int UsingError = 1004;

            /// <summary>An entity with the same key already exists.</summary>
            public const int Unicity = 1005;

            /// <summary>The entity may be being changed by another user at the same time.</summary>
            public const int MultiUserPotentialError = 1006;

            /// <summary>The user has not the right to do that on the entity (delete the last farms he may see).</summary>
            public const int ViolationRight = 1007;

            /// <summary>The entity is still used by others: a warning only (the plot services warn so and go on).</summary>
            public const int UsingWarning = 1008;
        }

        /// <summary>Violations on the value of a field.</summary>
        public static partial class FieldRef
        {
            public const int FieldRefBase = 2000;

            /// <summary>A required field is empty or too long.</summary>
            public const int Required = 2001;

            /// <summary>A field does not have the expected format.</summary>
            public const int InputFormat = 2002;

            /// <summary>A field does not agree with the other fields of the entity.</summary>
            public const int Consistency = 2003;

            /// <summary>A field's value is already taken by another entity.</summary>
            public const int Unicity = 2004;

            /// <summary>The user has not the right to give the field that value.</summary>
            public const int Right = 2006;
        }

        /// <summary>Errors raised by the database.</summary>
        public static partial class SQL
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
            public const int InvalidLength = 4003;
        }

        /// <summary>Errors of the platform's API calls.</summary>
        public static class PlatformAPI
        {
            /// <summary>The task (queue) id asked for does not exist.</summary>
            public const int InexistantTaskId = 5001;

            // The checks of a partner platform order (003 PlatformRuleService).
            public const int IEIdNullOrEmpty = 5002;
            public const int DomainLocationNull = 5003;
            public const int PartnerCountryCodeWrong = 5004;
            public const int MissingYearOrSIRET = 5005;
            public const int MissingFileName = 5006;
            public const int DatabaseVersionAppVersionNotSame = 5007;
            public const int AppVersionBadFormat = 5008;
            public const int PlatformVersionGreaterThanAppVersion = 5009;
            public const int UpgradeDatabaseRunning = 5010;

            // The collaborative platform's subscriptions (007 InputSpecificationService): no code given, a code already
            // linked in the domain, a code the platform does not know, a consent the platform refused, the platform not
            // reached.
            public const int SubscriptionCodeEmpty = 5011;
            public const int SubscriptionAlreadyLinked = 5012;
            public const int SubscriptionIncorrectCode = 5013;
            public const int SubscriptionErrorConsent = 5014;
            public const int PlatformUnreachable = 5015;
        }
    }
}
