using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Database;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Initialization;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Accès aux données de la synchro
    /// </summary>
    public partial class SynchroDalService
    {
        /// <summary>
        /// Version "sync" courante de la base (version du suivi des modifications)
        /// </summary>
        public BusinessResult<int> GetCurrentVersion()
        {
            BusinessResult<int> result = new BusinessResult<int>();
            result.Value = (int)DatabaseDalService.GetCurrentVersion(null, result);
            return result;
        }

        /// <summary>
        /// The change tracking version of the last referential publication (PV.ReferentialSyncVersion, written by
        /// <see cref="AddReferentialSyncVersion"/>); 0 when none was published.
        /// </summary>
        public static BusinessResult<long> LoadLastReferentialSyncVersion()
        {
            BusinessResult<long> result = new BusinessResult<long>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                const string query = @"SELECT TOP 1 SyncVersion FROM PV.ReferentialSyncVersion ORDER BY CreationDate DESC;";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                using (DataAccessScalarResult value = command.ExecuteScalar())
                {
                    result.Value = value.CommandResultAsLong ?? 0;
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// The sync versions a new domain starts from: each concept synchronised in the current domain, taken as
        /// synchronised up to the last referential publication (the referential is copied into the new domain at its
        /// initialisation, so its devices do not load it again).
        /// </summary>
        public static BusinessResult<List<SyncVersionsInitializationInfo>> LoadSyncVersionsInitializationInfo(long lastReferentialSyncVersion)
        {
            BusinessResult<List<SyncVersionsInitializationInfo>> result = new BusinessResult<List<SyncVersionsInitializationInfo>>();
            result.Value = new List<SyncVersionsInitializationInfo>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                const string query = @"SELECT DISTINCT ConceptId FROM PV.ConceptLastSyncVersions WHERE DomainId = @DomainId;";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(new SyncVersionsInitializationInfo
                            {
                                DomainId = SqlQueryService.GetCurrentDomainId(),
                                Concept = (SyncConcept)Convert.ToInt32(SqlQueryService.GetObjectFromDataReader(reader, "ConceptId"), CultureInfo.InvariantCulture),
                                LastClientSyncVersion = lastReferentialSyncVersion,
                                LastServerSyncVersion = lastReferentialSyncVersion
                            });
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Records a referential publication: the application version publishing it and the database's change tracking
        /// version at that moment, from which the ascending synchronisation of the referential goes on.
        /// </summary>
        public static BusinessResult AddReferentialSyncVersion(Version applicationVersion)
        {
            ParameterHelper.CheckNullParameter(applicationVersion, "applicationVersion");
            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                const string query = @"INSERT INTO PV.ReferentialSyncVersion (ApplicationVersion, SyncVersion, CreationDate)
VALUES (@ApplicationVersion, CHANGE_TRACKING_CURRENT_VERSION(), GETUTCDATE());";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@ApplicationVersion", applicationVersion.ToString(), false));
                    command.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
    }
}
