// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.FrameworkBusinessErrorKinds: error kinds of the framework's business violations.
namespace Lanlavik.Progiciel.Data
{
    public static class FrameworkBusinessErrorKinds
    {
        public static class DomainRef
        {
            public const int DomainIdNotFound = 1001;
            public const int InvalidLogOn = 1002;
            public const int InvalidPassword = 1003;
            public const int WrongPasswordConfirmation = 1004;
            public const int WrongPassword = 1005;
            public const int WrongOldPassword = 1006;
            public const int UserLogOnNotFound = 1007;
            public const int UserIdNotFound = 1008;
            public const int UnallowedOperation = 1009;
            public const int DomainsNotFound = 1010;
            public const int UserDomainIdChangeNotAllowed = 1011;
            public const int PasswordWillSoonExpire = 1012;
            public const int PasswordExpired = 1013;
            public const int UnsupportedDomainDatabase = 1014;
            public const int LicenceNotFound = 1015;
            public const int TermsOfUseRefused = 1016;
            public const int UserAlreadyExists = 1017;
            public const int DomainIdAlreadyExists = 1018;
            public const int ClientIdLengthError = 1019;
            public const int ClientIdNotFound = 1020;
            public const int DomainNameAlreadyExists = 1021;
            public const int DomainNameNotFound = 1022;
            public const int InvalidDomainName = 1023;
            public const int InvalidMail = 1024;
            public const int UserIsNotRoot = 1025;
            public const int DomainBase = 1026;
        }

        public static class TaskRef
        {
            /// <summary>The task is already in the queue for the same domain and token.</summary>
            public const int AlreadyInQueueError = 2001;

            /// <summary>No planned maintenance has the given id.</summary>
            public const int MaintenanceNotFound = 2002;

            /// <summary>No queued task has the given id.</summary>
            public const int QueueTaskNotFound = 2003;
        }
    }
}
