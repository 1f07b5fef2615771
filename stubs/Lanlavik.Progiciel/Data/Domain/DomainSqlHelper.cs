// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.DomainSqlHelper: finds where the database of a domain is and how its version stands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Progiciel.Data.Domain
{
    public static class DomainSqlHelper
    {
        private static readonly ConcurrentDictionary<(string, string, int), DomainLocation> _locations = new ConcurrentDictionary<(string, string, int), DomainLocation>();

        /// <summary>Records where a domain of an application is (the program start does it from settings).</summary>
        public static void RegisterApplicationDomain(string applicationName, DomainLocation location)
            => _locations[(applicationName ?? string.Empty, location.DataSetLabel ?? string.Empty, location.DomainId)] = location;

        /// <summary>The recorded location of the domain on one of the data sources; else the database of the settings' connection string.</summary>
        public static DomainLocation GetApplicationDomain(IEnumerable<string> dataSources, string applicationName, string datasetLabel, int domainId)
        {
            List<string> sources = dataSources?.ToList() ?? new List<string>();
            if (_locations.TryGetValue((applicationName ?? string.Empty, datasetLabel ?? string.Empty, domainId), out DomainLocation location)
                && (sources.Count == 0 || sources.Contains(location.DataSource)))
                return location;
            var builder = new SqlConnectionStringBuilder(ConnectBase.DefaultConnectionString ?? string.Empty);
            return new DomainLocation { DomainId = domainId, DataSetLabel = datasetLabel, DataSource = builder.DataSource, DataBaseName = builder.InitialCatalog };
        }

        /// <summary>The recorded locations of the application's domains on the data sources (all sources when none is given);
        /// when none is recorded, the database of the settings' connection string for the current domain.</summary>
        public static IEnumerable<DomainLocation> GetApplicationDomains(IEnumerable<string> dataSources, string applicationName)
        {
            List<string> sources = dataSources?.Where(s => s != null).ToList() ?? new List<string>();
            List<DomainLocation> locations = _locations
                .Where(entry => entry.Key.Item1 == (applicationName ?? string.Empty) && (sources.Count == 0 || sources.Contains(entry.Value.DataSource)))
                .Select(entry => entry.Value)
                .ToList();
            if (locations.Count > 0)
                return locations;
            var builder = new SqlConnectionStringBuilder(ConnectBase.DefaultConnectionString ?? string.Empty);
            return new[] { new DomainLocation { DomainId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current?.DomainId ?? 0, DataSource = builder.DataSource, DataBaseName = builder.InitialCatalog } };
        }

        /// <summary>
        /// Creates a database on the data source from the application's reference files (found in the server's folder of
        /// database files): the data file is copied to the path given, the log beside it ({name}_log.ldf), and the copy is
        /// attached under the name given. A file or SQL error is added to the result.
        /// </summary>
        public static void CreateApplicationDataBaseByCopy(string dataSource, string databaseName, string dataFilePath, DataBaseFiles referenceFiles,
            ApplicationDescription application, ref BusinessResult businessResult)
        {
            businessResult ??= new BusinessResult();
            try
            {
                var sqlHelper = new Lanlavik.Data.SqlClient.SqlHelper(dataSource);
                string referenceDirectory = sqlHelper.DatabaseDirectoryPath;
                string directory = System.IO.Path.GetDirectoryName(dataFilePath);
                string logFileName = databaseName + "_log";
                System.IO.File.Copy(System.IO.Path.Combine(referenceDirectory, referenceFiles.DataFileName), dataFilePath);
                System.IO.File.Copy(System.IO.Path.Combine(referenceDirectory, referenceFiles.LogFileName), System.IO.Path.Combine(directory, logFileName + ".ldf"));
                sqlHelper.AttachBase(databaseName, System.IO.Path.GetFileNameWithoutExtension(dataFilePath), directory, logFileName);
            }
            catch (Exception exception) when (exception is SqlException || exception is System.IO.IOException || exception is UnauthorizedAccessException)
            {
                businessResult.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, exception.Message);
            }
        }

        /// <summary>How the database version stands against the versions the application runs on (bounds unset are not checked).</summary>
        public static DatabaseStatus GetDomainStatus(ApplicationDescription application, Version databaseVersion)
        {
            if (!string.IsNullOrEmpty(application?.VersionBaseMax) && databaseVersion > new Version(application.VersionBaseMax))
                return DatabaseStatus.RegenerationOverVersion;
            if (!string.IsNullOrEmpty(application?.VersionBaseMin) && databaseVersion < new Version(application.VersionBaseMin))
                return DatabaseStatus.NotCompliantVersion;
            return DatabaseStatus.Compliant;
        }

        /// <summary>
        /// How the database version (as the database's Version property gives it) stands against the deployed application:
        /// New at its highest database version, Old below it, OldRuleNotUpdated below the lowest it reads (or no version),
        /// OverVersion above the highest.
        /// </summary>
        public static DatabaseStatus GetDomainStatus(Lanlavik.ServiceModel.Configuration.ApplicationInformations application, string databaseVersion)
        {
            if (string.IsNullOrEmpty(databaseVersion))
                return DatabaseStatus.OldRuleNotUpdated;
            var version = new Version(databaseVersion);
            if (!string.IsNullOrEmpty(application?.VersionBaseMax))
            {
                int compared = version.CompareTo(new Version(application.VersionBaseMax));
                if (compared > 0)
                    return DatabaseStatus.OverVersion;
                if (compared == 0)
                    return DatabaseStatus.New;
            }
            if (!string.IsNullOrEmpty(application?.VersionBaseMin) && version < new Version(application.VersionBaseMin))
                return DatabaseStatus.OldRuleNotUpdated;
            return string.IsNullOrEmpty(application?.VersionBaseMax) ? DatabaseStatus.New : DatabaseStatus.Old;
        }
    }
}
