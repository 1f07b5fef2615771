/*
 * Reads and writes the referential version record of the current domain, and finds creation
 * versions from SQL Server change tracking on PV.PhytoUse for synchronization. LoadReferential
 * joins PV.Referential with the PV.Synchronization row keyed by TaskPVRule.ReferentialSyncId.
 * UpdateReferential writes the same date and completion flag to both tables inside one new
 * transaction, so a later load reads them back. GetCreationVersions lists one row id per creation
 * version below a bound, newest first. GetLastCreationVersion keeps the ids still present in the
 * database and returns the highest of their versions, or -1. Missing rows are reported as
 * violations in BusinessResult objects, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;

using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Referential;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Sync;

namespace Lanlavik.PV.Core.Referential
{
    /// <summary>
    /// Static members take an explicit connection; the instance members open their own Connect or
    /// delegate with a null connection.
    /// </summary>
    public class ReferentialService : ServiceBase, IReferentialService
    {
        #region DAL Client

        #region Properties
        /// <summary>
        /// Always Referential, whatever the instance.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.Referential; } }
        #endregion

        #region Methods
        /// <summary>
        /// Value is created before the read, so callers get an empty Referential with default
        /// fields, never null, when no row is read (for example when PV.Referential does not exist
        /// and the guarded SELECT does not run).
        /// </summary>
        public static BusinessResult<Common.Referential.Referential> LoadReferential(ConnectBase connect)
        {
            BusinessResult<Common.Referential.Referential> outputResult = new BusinessResult<Common.Referential.Referential>();

            // The session reports into outputResult, and Complete is called only when that result
            // is still a success.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, outputResult))
            {

                // Attention, en raison de l'upgrade de référentiel, on ne sait pas si la table existe en base ou pas.
                string cmdSql = @" if exists (select 1 from sysobjects where id = object_id('PV.Referential') and type = 'U')  
                                                    SELECT PV.Referential.ApplicationMinVersion as ApplicationMinVersion,
                                                       PV.Referential.ApplicationMaxVersion as ApplicationMaxVersion,
                                                       PV.Referential.ReferentialVersion as ReferentialVersion,
                                                       PV.Synchronization.LastSyncDate as LastSyncDate,
                                                       PV.Synchronization.IsSyncComplete as IsSyncComplete
                                                    FROM PV.Referential, PV.Synchronization
                                                    WHERE PV.Synchronization.Id = @SynchronizationId
                                                    AND PV.Synchronization.DomainId = @LanlavikDomainId
                                                    AND PV.Referential.DomainId = @LanlavikDomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(cmdSql))
                {
                    command.Parameters.Clear();
                    // Both tables are filtered on the domain; PV.Synchronization is also filtered
                    // on the referential sync id, so the join yields at most one pairing per
                    // matching Referential row, and only the first row read is used.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SynchronizationId", TaskPVRule.ReferentialSyncId));
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    
                    using (DataAccessReaderResult soDataReader = command.ExecuteReader())
                    {
                        outputResult.Value = new Common.Referential.Referential();
                        if (soDataReader.Read())
                        {
                            outputResult.Value.ApplicationMinVersion = SqlQueryService.GetStringFromDataReader(soDataReader, "ApplicationMinVersion");
                            outputResult.Value.ApplicationMaxVersion = SqlQueryService.GetStringFromDataReader(soDataReader, "ApplicationMaxVersion");
                            outputResult.Value.ReferentialVersion = SqlQueryService.GetStringFromDataReader(soDataReader, "ReferentialVersion");
                            // The completion flag and the date come from PV.Synchronization, not
                            // from PV.Referential.IsUpdateComplete and UpdateDate, although
                            // UpdateReferential writes both.
                            outputResult.Value.IsUpdateComplete = SqlQueryService.GetSmallIntFromDataReader(soDataReader, "IsSyncComplete");
                            // The date is read with DateTimeKind.Unspecified, so no time zone is
                            // assumed.
                            outputResult.Value.UpdateDate = SqlQueryService.GetDateFromDataReader(soDataReader, "LastSyncDate", DateTimeKind.Unspecified);
                        }
                    }
                }
                if (outputResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return outputResult;
        }

        /// <summary>
        /// Delegates to the static overload with a null connection argument.
        /// </summary>
        public BusinessResult<Common.Referential.Referential> LoadReferential()
        {
            return LoadReferential(null);
        }

        /// <summary>
        /// referential must not be null; it is checked before the result or any connection is
        /// created.
        /// </summary>
        public void UpdateReferential(Common.Referential.Referential referential, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(referential, "referential");

            businessResult = new BusinessResult();
            string cmdSql;

            // RequiresNew gives both UPDATEs a transaction of their own, separate from any ambient
            // one: they commit together or, when the scope is disposed without Complete, not at
            // all.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    cmdSql = @"UPDATE PV.Referential SET PV.Referential.ApplicationMinVersion = @ApplicationMinVersion,
                                                                      PV.Referential.ApplicationMaxVersion = @ApplicationMaxVersion,
                                                                      PV.Referential.ReferentialVersion = @ReferentialVersion,
                                                                      PV.Referential.UpdateDate = @UpdateDate,
                                                                      PV.Referential.IsUpdateComplete = @IsUpdateComplete                                                                   
                                                               WHERE PV.Referential.DomainId = @LanlavikDomainId;";

                    using (SqlCommand command = (SqlCommand)connect.CreateSqlCommand(cmdSql))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@ApplicationMinVersion", referential.ApplicationMinVersion, false));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@ApplicationMaxVersion", referential.ApplicationMaxVersion, false));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@ReferentialVersion", referential.ReferentialVersion, false));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@UpdateDate", referential.UpdateDate));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUpdateComplete", referential.IsUpdateComplete));
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // Zero affected rows means the domain has no PV.Referential row; a
                        // violation is added but the second update still runs, and the transaction
                        // is later left uncommitted.
                        if (command.ExecuteNonQuery() == 0 )
                        {
                            businessResult.EntitiesRef[referential].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                        }
                    }

                    // Writes the same date and flag to the synchronization row so LoadReferential,
                    // which reads them from here, sees the values just written.
                    cmdSql = @"UPDATE PV.Synchronization
                                                SET PV.Synchronization.LastSyncDate = @LastSyncDate,
                                                    PV.Synchronization.IsSyncComplete = @IsSyncComplete
                                                WHERE PV.Synchronization.Id = @SynchronizationId 
                                                AND PV.Synchronization.DomainId = @LanlavikDomainId;";

                    using (SqlCommand command = (SqlCommand)connect.CreateSqlCommand(cmdSql))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SynchronizationId", TaskPVRule.ReferentialSyncId));
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastSyncDate", referential.UpdateDate));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSyncComplete", referential.IsUpdateComplete));

                        if (command.ExecuteNonQuery() == 0)
                        {
                            businessResult.EntitiesRef[referential].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                        }
                    }

                    // Commits only when neither update reported a missing row.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// lastVersion is an exclusive upper bound on creation versions; -1 means first sync.
        /// threshold limits the number of rows returned.
        /// </summary>
        public Dictionary<Guid, Int32> GetCreationVersions(SyncConcept concept, Int32 lastVersion, Int32 threshold, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            

            Dictionary<Guid, Int32> creationVersions = null;
            string cmdSql = null;

            // S'il s'agit de la première sync, on veut toutes les lignes, donc il faut que le @LastVersion soit > au max version en base.
            if (lastVersion == -1)
            {
                // Example: current version 120 gives lastVersion 121, so objects created at
                // version 120 pass the strict < filter.
                BusinessResult<Int32> currentVersion = new SynchroDalService().GetCurrentVersion();
                businessResult.Merge(currentVersion);
                if (businessResult.HasViolations())
                {
                    // Returns null, with the violations left in businessResult, when the current
                    // version cannot be read.
                    return null;
                }
                // Pour récupérer la premiere sync de objet dont la première insertion a eu lieu à la version 0, il faut que le @LastVersion
                // soit > à la premiere version
                lastVersion = currentVersion.Value + 1;
            }

            using (Connect connect = new Connect())
            {
                connect.Open();
                
                // threshold is formatted with the invariant culture directly into TOP, since it is
                // part of the SQL text rather than a parameter. The query lists changes since
                // version 0, drops deletions and rows with no creation version, joins PhytoUse to
                // keep the current domain, and groups by creation version. For each version it
                // keeps the lexically smallest id string, newest first. Example: threshold 3,
                // lastVersion 121 and versions 120, 118, 117 and 90 give 120, 118 and 117.
                cmdSql = String.Format(CultureInfo.InvariantCulture, @"SELECT TOP {0} Min(CAST(CT.Id as nvarchar(36))) as Id,
                                                                                     CT.SYS_CHANGE_CREATION_VERSION 
                                                                      FROM CHANGETABLE(CHANGES PV.PhytoUse, 0) CT
                                                                      INNER JOIN PV.PhytoUse ON PV.PhytoUse.Id = CT.Id
                                                                      WHERE CT.SYS_CHANGE_OPERATION <> 'D' 
                                                                      AND CT.SYS_CHANGE_CREATION_VERSION IS NOT NULL 
                                                                      AND CT.SYS_CHANGE_CREATION_VERSION < @LastVersion
                                                                      AND PV.PhytoUse.DomainId = @DomainId
                                                                      GROUP by CT.SYS_CHANGE_CREATION_VERSION
                                                                      ORDER BY CT.SYS_CHANGE_CREATION_VERSION Desc;", threshold);


                using (SqlCommand command = (SqlCommand)connect.CreateSqlCommand(cmdSql))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@LastVersion", lastVersion));
                    // 1200 seconds.
                    command.CommandTimeout = 1200; // 20 mn

                    using (SqlDataReader soDataReader = command.ExecuteReader())
                    {
                        // The dictionary is created only once the reader is open, so it is empty,
                        // not null, when no row matches.
                        creationVersions = new Dictionary<Guid, Int32>();

                        while (soDataReader.Read())
                        {

                            // The id was cast to nvarchar so MIN could be applied; it is parsed
                            // back into a Guid here.
                            Guid tId = new Guid(SqlQueryService.GetStringFromDataReader(soDataReader, "Id"));
                            // The change-tracking version is read as a long and narrowed to Int32.
                            Int32 tVersion = (Int32)SqlQueryService.GetLongFromDataReader(soDataReader, "SYS_CHANGE_CREATION_VERSION");
                            creationVersions.Add(tId, tVersion);
                        }
                    }
                }
            }
            return creationVersions;
        }

        /// <summary>
        /// creationVersions must not be null, since its keys are read straight away. The result is
        /// the highest version whose id still exists in PV.PhytoUse, or -1.
        /// </summary>
        public Int32 GetLastCreationVersion(SyncConcept concept, Dictionary<Guid, Int32> creationVersions, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            Int32 result = -1;

            // Via les creationVersions, on va chercher les objets existants dans la base.
            List<Guid> existingIds = new CommonRuleService()
                .GetExistingIds<Guid>(
                    creationVersions.Select(item => item.Key).ToList(),
                    "PV.PhytoUse",
                    "Id",
                    DataKinds.KindOfSyncDownload,
                    null,
                    businessResult);
            if (existingIds != null && existingIds.Any())
            {
                // Example: {A: 120, B: 118} where only B still exists gives 118. If existingIds
                // has none of the keys, FirstOrDefault yields a default pair and the result is 0,
                // not -1.
                result = creationVersions
                            .Where(item => existingIds.Contains(item.Key))      // Filtrage des creationVersions : on conserve les valeurs de creationVersions si l'objet existe en base.
                            .OrderByDescending(item => item.Value)                   // Tri decroissant sur la version.
                            .FirstOrDefault().Value;                                 // Le premier est le plus haut : le plus récent.
            }

            // Rappel : s'il n'y a aucune version existante, alors on renvoi -1 (Première initialisation)
            return result;
        }

        /// <summary>
        /// Nombre d'élément d'une table
        /// </summary>
        /// <param name="tableName">Table</param>
        /// <param name="dataKinds">Type de donnée</param>
        /// <returns>Nombre d'élément</returns>
        public BusinessResult<Int32> GetCount(string tableName, Lanlavik.PV.Common.DataKinds dataKinds)
        {
            // Delegates to the static CommonRuleService.GetCount with a null third argument.
            return CommonRuleService.GetCount(tableName, dataKinds, null);
        }

        #endregion Methods

        #endregion DAL Client
    }
}
