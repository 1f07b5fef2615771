// Stand-in for the maker's framework attribute Lanlavik.Progiciel.Data.Design.MethodAccessAttribute: which checks the service host
// makes before a call of the method (all false: callable without a user session, e.g. by the task manager).
using System;

namespace Lanlavik.Progiciel.Data.Design
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MethodAccessAttribute : Attribute
    {
        public MethodAccessAttribute(bool checkAuthentication, bool checkLicence, bool checkDomain, bool checkRights, bool checkContext)
        {
            CheckAuthentication = checkAuthentication;
            CheckLicence = checkLicence;
            CheckDomain = checkDomain;
            CheckRights = checkRights;
            CheckContext = checkContext;
        }

        public bool CheckAuthentication { get; }

        public bool CheckLicence { get; }

        public bool CheckDomain { get; }

        public bool CheckRights { get; }

        public bool CheckContext { get; }
    }
}
