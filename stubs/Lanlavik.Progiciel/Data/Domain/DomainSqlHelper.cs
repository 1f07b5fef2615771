// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.DomainSqlHelper: domain database helpers.
using System;

namespace Lanlavik.Progiciel.Data.Domain
{
    public static class DomainSqlHelper
    {
        /// <summary>How the database version stands against the versions the application runs on (bounds unset are not checked).</summary>
        public static DatabaseStatus GetDomainStatus(ApplicationDescription application, Version databaseVersion)
        {
            if (!string.IsNullOrEmpty(application?.VersionBaseMax) && databaseVersion > new Version(application.VersionBaseMax))
                return DatabaseStatus.RegenerationOverVersion;
            if (!string.IsNullOrEmpty(application?.VersionBaseMin) && databaseVersion < new Version(application.VersionBaseMin))
                return DatabaseStatus.NotCompliantVersion;
            return DatabaseStatus.Compliant;
        }
    }
}
