//-- Content : Inheritance class containing all the Methods which call the SQL requests about farm
//------------------------------------------------------------------------------------------------------
namespace Lanlavik.PV.Core.Third.Farm
{
    using System;
    using System.Collections.Generic;
    using System.Transactions;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.Progiciel.Data;

    using Microsoft.Data.SqlClient;

    /// <summary>
    /// This file will implement all stored procedures to execute
    /// </summary>
    public partial class FarmDalService : ThirdDalService, IFarmDataAccess
    {
        /// <summary>
        /// Load the ids of the farm groups from the farm ids
        /// </summary>
        private const string LoadFarmGroupIdsFromFarmIdsQuery = @"
SELECT DISTINCT FarmId, FarmGroupId
FROM PV.Farm
WHERE PV.Farm.FarmId IN (SELECT id FROM @FarmIds)
AND PV.Farm.DomainId = @DomainId;";

        /// <summary>
        /// Load the ids of the supports from the farm ids
        /// </summary>
        private const string LoadSupportIdsFromFarmIdsQuery = @"
SELECT FarmId, SupportId
FROM PV.Farm
WHERE PV.Farm.FarmId IN (SELECT id FROM @farmIds)
AND PV.Farm.DomainId = @DomainId;";

        /// <summary>
        /// Loads the remaining farm group ids that are not referenced by the farms to delete
        /// </summary>
        /// <remarks>Output column: FarmGroupIds</remarks>
        private const string LoadRemainingFarmGroupIdsQuery = @"
SELECT DISTINCT FarmGroupId as FarmGroupId
FROM PV.Farm
WHERE PV.Farm.FarmGroupId IN (SELECT id FROM @FarmGroupIds)
AND PV.Farm.FarmId NOT IN (Select Id FROM @FarmIds)
AND PV.Farm.DomainId = @DomainId;";

        /// <summary>
        /// Delete the farms from the specified ids
        /// </summary>
        private const string DeleteFarmsFromFarmIdsQuery = @"
DELETE PV.Farm 
FROM PV.Farm 
WHERE PV.Farm.FarmId IN (SELECT Id FROM @FarmIds) 
AND PV.Farm.DomainId = @DomainId;";

        /// <summary>
        /// Delete the supports from the specified ids
        /// </summary>
        private const string DeleteSupportsFromFarmIdsQuery = @"
DELETE Support 
FROM PV.Support 
WHERE PV.Support.Id IN (SELECT Id FROM @SupportIds)
AND PV.Support.DomainId = @DomainId;";

        /// <summary>
        /// Gets the sync concept id.
        /// </summary>
        public new static SyncConcept SyncConcept
        {
            get
            {
                return SyncConcept.Farm;
            }
        }

        /// <summary>
        /// Gets a farm group id.
        /// </summary>
        /// <param name="connect">connect of database</param>
        /// <param name="businessResult">business result</param>
        /// <returns>Farm group id</returns>
        public new Guid? GetFarmGroupId(Connect connect, BusinessResult businessResult)
        {
            // Stays null until the connection is obtained, so the finally block can pass it to
            // DisposeConnectLocal together with the caller's connect.
            Connect connection = null;

            Guid? returnValue = null;

            // Stays null when the command is never reached, and the count check below treats that
            // case as no result.
            List<Guid> listFarmGroupIds = null;

            // A local result is created so the HasViolations and Analyze calls below always have
            // an object; violations recorded on it are not visible to a caller who passed null.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // No farm-group id filter is applied, so the query returns every farm group of the
            // current domain.
            string sqlQueryStatement = @"SELECT
                                            PV.FarmGroup.Id as Id
                                      FROM
                                            PV.FarmGroup
                                      WHERE
                                            PV.FarmGroup.DomainId = @DomainId";

            // The scope option comes from the caller's connect object, and the scope is completed
            // only when no violation is recorded; otherwise disposing it at the end of the using
            // block rolls back any work done inside it.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Open a connection to the database                        
                    connection = DalHelper.GetConnectLocal(connect);

                    // Create sqlCommand with the current connection
                    using (SqlCommand sqlCommand = connection.CreateSqlCommand(sqlQueryStatement))
                    {
                        // Clear command parameters
                        sqlCommand.Parameters.Clear();

                        // Initialize command parameters
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The list is created only just before the reader runs, which is why the
                        // final check still guards against null.
                        listFarmGroupIds = new List<Guid>();

                        // Execute the command
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            // Parse the dataReader to retrieve the Farm Group Ids
                            while (sqlDataReader.Read())
                            {
                                // Every row is kept, so the count check below can tell a single
                                // farm group from several.
                                listFarmGroupIds.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id"));
                            }
                        }
                    }

                    // A violation already present on a result passed in by the caller also
                    // prevents completion, even though this method only reads.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is handed to the farm exception handler with the business
                    // result and is not rethrown, so the method still returns normally; since
                    // Complete was not reached, the scope rolls back.
                    new SqlDataExceptionHandlerFarm().Analyze(sqlException, businessResult);
                }
                finally
                {
                    // Close the database connection
                    DalHelper.DisposeConnectLocal(connection, connect);
                }
            }

            // An id is returned only when the domain holds exactly one farm group; zero rows, two
            // or more rows, or a null list all give null.
            if (listFarmGroupIds != null && listFarmGroupIds.Count == 1)
            {
                returnValue = listFarmGroupIds[0];
            }

            // Null means that no single farm group could be identified.
            return returnValue;
        }

        /// <summary>
        /// Get a farm group.
        /// </summary>
        /// <param name="farmId">The farm id</param>
        /// <param name="connect">connect of database</param>
        /// <param name="businessResult">business result</param>
        /// <returns>Farm group Id</returns>
        public static Guid GetFarmGroupId(Guid farmId, Connect connect, BusinessResult businessResult)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(farmId, "farmId");

            // A local result gives the exception handler below an object to write into when the
            // caller passes null.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Guid.Empty is the value returned when no farm matches the id in the domain, or when
            // a SQL error occurs before a row is read.
            Guid farmGroupId = Guid.Empty;

            // Both the domain and the farm id filter the row, so a farm id from another domain
            // yields no row.
            const string SqlQueryStatement =
                @"  SELECT PV.Farm.FarmGroupId AS FarmGroupId
                                    FROM PV.Farm
                                    WHERE PV.Farm.DomainId = @DomainId
                                    AND PV.Farm.FarmId = @FarmId;";

            // Unlike the instance overload, this read opens no transaction scope of its own.
            Connect connection = null;
            try
            {
                // The connection comes from the caller's connect object and is released in the
                // finally block through DisposeConnectLocal.
                connection = DalHelper.GetConnectLocal(connect);

                using (SqlCommand sqlCommand = connection.CreateSqlCommand(SqlQueryStatement))
                {
                    // Clear command parameters
                    sqlCommand.Parameters.Clear();

                    // Initialize command parameters
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // Initialize command parameters
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                    // Execute the command
                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        // Parse the dataReader
                        if (sqlDataReader.Read())
                        {
                            // Only the first row is read; any further rows for the same farm id
                            // are ignored.
                            farmGroupId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "FarmGroupId");
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // The SQL error is recorded through the farm handler rather than thrown, so
                // callers have to check businessResult to tell a failure apart from a missing
                // farm.
                new SqlDataExceptionHandlerFarm().Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connection, connect);
            }

            // The result is either the farm's group id or Guid.Empty.
            return farmGroupId;
        }

        /// <summary>
        /// Get or insert a new farm group.
        /// </summary>
        /// <param name="proposedFarmGroup">The proposed farm group</param>
        /// <param name="connect">connect of database</param>
        /// <param name="businessResult">business result</param>
        /// <returns>The corresponding farm group (may be new)</returns>
        public FarmGroup GetFarmGroup(FarmGroup proposedFarmGroup, Connect connect, BusinessResult businessResult)
        {
            // A local result lets the HasViolations check and the exception handler work when the
            // caller passes null.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            Connect connection = null;

            // The empty values act as a "not found" marker; the branch below tests Id against
            // Guid.Empty to choose between update and insert.
            FarmGroup returnFarmGroup = new FarmGroup();
            {
                returnFarmGroup.Id = Guid.Empty;
                returnFarmGroup.Name = string.Empty;
                returnFarmGroup.CompanyId = Guid.Empty;
                returnFarmGroup.CustomerId = string.Empty;
            }

            // Set only when the company update actually changes a row; it triggers the cleanup of
            // filter settings and links that follows.
            var setGroupCompany = false;

            // One command variable is reused for the three statements that run after a company
            // change.
            SqlCommand sqlCommand;
            // Stays null unless a company change happened, which the null check before the filter
            // update relies on.
            List<Guid> farmLaborIds = null;

            // The id filter is appended later for non-MAE solutions; for MAE, every farm group of
            // the domain is read.
            string sqlQueryStatement = @"SELECT
                                            PV.FarmGroup.Id as Id,
                                            PV.FarmGroup.Name as Name,
                                            PV.FarmGroup.CompanyId as CompanyId,
                                            PV.FarmGroup.CustomerId,
                                            PV.FarmGroup.OrganismClientKindId
                                      FROM
                                            PV.FarmGroup
                                      WHERE
                                            PV.FarmGroup.DomainId = @DomainId";

            string sqlModificationNameStatement = @"UPDATE PV.FarmGroup
                                            SET Name = @Name
                                            WHERE PV.FarmGroup.DomainId = @DomainId
                                            AND PV.FarmGroup.Id = @FarmGroupId;";

            string sqlModificationCompanyStatement = @"UPDATE PV.FarmGroup
                                            SET CompanyId = @CompanyId
                                            WHERE PV.FarmGroup.DomainId = @DomainId
                                            AND PV.FarmGroup.Id = @FarmGroupId;";

            string sqlModificationCustomerIdStatement = @"UPDATE PV.FarmGroup
                                                    SET CustomerId = @CustomerId
                                                    WHERE PV.FarmGroup.DomainId = @DomainId
                                                    AND PV.FarmGroup.Id = @FarmGroupId;";

            string sqlModificationOrganismClientKindIdStatement = @"UPDATE PV.FarmGroup
                                                    SET OrganismClientKindId = @OrganismClientKindId
                                                    WHERE PV.FarmGroup.DomainId = @DomainId
                                                    AND PV.FarmGroup.Id = @FarmGroupId;";

            // A null OrganismClientKindId is inserted when the proposed kind is 0, as in the
            // update statement.
            string sqlInsertFarmGroupStatement = @"INSERT PV.FarmGroup (Id, DomainId, CompanyId, Name, CustomerId, OrganismClientKindId)
                                            VALUES (@FarmGroupId, @DomainId, @CompanyId, @Name, @CustomerId, @OrganismClientKindId);";

            // Only farm labors of this group that have a DefaultFilterSettings row (joined on
            // ThirdId) are returned.
            string sqlSelectFarmLaborIdsStatement = @"SELECT PV.FarmLabor.FarmLaborId as FarmLaborId
                                            FROM PV.FarmLabor
                                            INNER JOIN PV.DefaultFilterSettings ON PV.FarmLabor.FarmLaborId = PV.DefaultFilterSettings.ThirdId
                                            WHERE PV.FarmLabor.DomainId = @DomainId
                                            AND PV.DefaultFilterSettings.DomainId = @DomainId 
                                            AND PV.FarmLabor.FarmGroupId = @FarmGroupId;";

            // Removes group links of thirds that are company labors of the old company and have a
            // non-null UserId; other group links are kept.
            string sqlDeleteThird_FarmGroup = @"DELETE PV.Third_FarmGroup
                                                  FROM PV.Third_FarmGroup
                                                  INNER JOIN PV.Third ON (PV.Third.Id = PV.Third_FarmGroup.ThirdId AND PV.Third.DomainId = PV.Third_FarmGroup.DomainId)
                                                  INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.CompanyLabor.DomainId = PV.Third.DomainId)
                                                  WHERE PV.Third.UserId IS NOT NULL
                                                  AND PV.CompanyLabor.CompanyId = @OldCompanyId 
                                                  AND PV.Third_FarmGroup.FarmGroupId = @FarmGroupId
                                                  AND PV.Third_FarmGroup.DomainId = @DomainId;";

            // Removes farm filter entries for this group's farms, except those belonging to filter
            // settings that are linked to the new company.
            string sqlDeleteDefaultFilterSettings_Farm = @"DELETE PV.DefaultFilterSettings_Farm 
                                                         FROM PV.DefaultFilterSettings_Farm
                                                         INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.DefaultFilterSettings_Farm.FarmId AND PV.Farm.DomainId = PV.DefaultFilterSettings_Farm.DomainId)
                                                         WHERE PV.DefaultFilterSettings_Farm.DefaultFilterSettingsId NOT IN (SELECT PV.DefaultFilterSettings.Id 
                                                                                                                             FROM PV.DefaultFilterSettings
                                                                                                                             INNER JOIN PV.DefaultFilterSettings_Company ON (PV.DefaultFilterSettings.Id = PV.DefaultFilterSettings_Company.DefaultFilterSettingsId AND PV.DefaultFilterSettings.DomainId = PV.DefaultFilterSettings_Company.DomainId)
                                                                                                                             WHERE PV.DefaultFilterSettings.DomainId = @DomainId
                                                                                                                             AND PV.DefaultFilterSettings_Company.CompanyId = @NewCompanyId) 
                                                         AND PV.Farm.FarmGroupId = @FarmGroupId
                                                         AND PV.DefaultFilterSettings_Farm.DomainId = @DomainId;";

            // Create Scope transaction
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Open connection to connection database
                    connection = DalHelper.GetConnectLocal(connect);

                    // Define the query : filter on the proposed id unless the solution is for MAE
                    CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
                    // For MAE the query keeps no id filter, so the loop below sees every farm
                    // group of the domain and the proposed id plays no part in the lookup.
                    if (customerKind != CustomerKind.MAE)
                    {
                        sqlQueryStatement += " AND PV.FarmGroup.Id = @Id;";
                    }

                    using (SqlCommand sqlCommandSelect = connection.CreateSqlCommand(sqlQueryStatement))
                    {
                        sqlCommandSelect.Parameters.Clear();
                        sqlCommandSelect.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // Initialize command parameters
                        if (customerKind != CustomerKind.MAE)
                        {
                            // The @Id parameter is added only when the id filter was appended, so
                            // the parameter list matches the query text.
                            sqlCommandSelect.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", proposedFarmGroup.Id));
                        }

                        using (SqlDataReader sqlDataReader = sqlCommandSelect.ExecuteReader())
                        {
                            // Each row overwrites Name, CompanyId, CustomerId and
                            // OrganismClientKind, so with several rows (the MAE case) the object
                            // holds the last row read; the query has no ORDER BY, so which row
                            // comes last is not fixed by the query.
                            while (sqlDataReader.Read())
                            {
                                Guid farmGroupManagerId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");

                                returnFarmGroup.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
                                returnFarmGroup.CompanyId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "CompanyId");
                                returnFarmGroup.CustomerId = SqlQueryService.GetStringFromDataReader(sqlDataReader, "CustomerId");
                                // A value of -1 from the reader is mapped to 0 before the cast;
                                // the column is read twice, once for the test and once for the
                                // value.
                                returnFarmGroup.OrganismClientKind = (OrganismClientKinds)(SqlQueryService.GetIntFromDataReader(sqlDataReader, "OrganismClientKindId") == -1 ? 0 : SqlQueryService.GetIntFromDataReader(sqlDataReader, "OrganismClientKindId"));

                                // Id is set only from a non-empty row id, so a row with an empty
                                // id still overwrites the other fields but does not switch the
                                // method into the update branch.
                                if (farmGroupManagerId != Guid.Empty)
                                {
                                    returnFarmGroup.Id = farmGroupManagerId;
                                }
                            }
                        }
                    }

                    // If a company manager has been found, we need to update it's name
                    if (returnFarmGroup.Id != Guid.Empty)
                    {
                        // A null or empty proposed name never clears the stored name. The
                        // comparison is ordinal and case-sensitive, so "Farm A" against "farm a"
                        // triggers the update.
                        if (!string.IsNullOrEmpty(proposedFarmGroup.Name) && proposedFarmGroup.Name != returnFarmGroup.Name)
                        {
                            using (SqlCommand sqlCommandModification = connection.CreateSqlCommand(sqlModificationNameStatement))
                            {
                                sqlCommandModification.Parameters.Clear();
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", returnFarmGroup.Id));
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", proposedFarmGroup.Name, false));
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                sqlCommandModification.ExecuteNonQuery();
                            }
                        }

                        // Update the FarmCompany Company Id
                        if (!proposedFarmGroup.CompanyId.IsNullOrEmpty() && proposedFarmGroup.CompanyId != returnFarmGroup.CompanyId)
                        {
                            // returnFarmGroup.CompanyId is left at the old value on purpose,
                            // because the cleanup below passes it as @OldCompanyId.
                            using (SqlCommand sqlCommandModification = connection.CreateSqlCommand(sqlModificationCompanyStatement))
                            {
                                sqlCommandModification.Parameters.Clear();
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", returnFarmGroup.Id));
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", proposedFarmGroup.CompanyId));
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                // The flag is raised only when the UPDATE reports at least one
                                // affected row, so a row that is not found changes no links or
                                // filters.
                                if (sqlCommandModification.ExecuteNonQuery() != 0)
                                {
                                    setGroupCompany = true;
                                }
                            }
                        }

                        // Update the FarmCompany Customer Id
                        if (proposedFarmGroup.CustomerId != returnFarmGroup.CustomerId)
                        {
                            using (SqlCommand sqlCommandModification = connection.CreateSqlCommand(sqlModificationCustomerIdStatement))
                            {
                                sqlCommandModification.Parameters.Clear();
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", returnFarmGroup.Id));
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateStringParameter("@CustomerId", proposedFarmGroup.CustomerId, false));
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                sqlCommandModification.ExecuteNonQuery();
                            }
                        }

                        // Update the FarmCompany organism client kind
                        if (proposedFarmGroup.OrganismClientKind != returnFarmGroup.OrganismClientKind)
                        {
                            using (SqlCommand sqlCommandModification = connection.CreateSqlCommand(sqlModificationOrganismClientKindIdStatement))
                            {
                                sqlCommandModification.Parameters.Clear();
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", returnFarmGroup.Id));
                                // A kind of 0 is sent as null and any other kind as its integer
                                // value; for example, kind 0 writes null and kind 2 writes 2.
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateIntParameter("@OrganismClientKindId", (int?)(proposedFarmGroup.OrganismClientKind) != 0 ? (int?)proposedFarmGroup.OrganismClientKind : null));
                                sqlCommandModification.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                sqlCommandModification.ExecuteNonQuery();
                            }
                        }

                        // Get the farm labors
                        if (setGroupCompany)
                        {
                            // The farm labor ids are gathered only after a company change, since
                            // they feed the company filter update below.
                            using (sqlCommand = connection.CreateSqlCommand(sqlSelectFarmLaborIdsStatement))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", returnFarmGroup.Id));

                                using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    farmLaborIds = new List<Guid>();

                                    while (sqlDataReader.Read())
                                    {
                                        farmLaborIds.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "FarmLaborId"));
                                    }
                                }
                            }

                            // The filter update is skipped when no farm labor of the group has
                            // default filter settings.
                            if (farmLaborIds != null && farmLaborIds.Count > 0)
                            {
                                List<Guid> farmLaborCompanyIds = new List<Guid>();
                                farmLaborCompanyIds.Add(proposedFarmGroup.CompanyId);
                                // The call shares this connection and business result, so any
                                // violation it records stops the transaction from completing at
                                // the end of this method.
                                new DefaultFilterSettingsDalService().UpdateDefaultFilterSettings_Company(farmLaborIds, farmLaborCompanyIds, connection, businessResult);
                            }

                            // The link and filter cleanup needs a previous company; when the group
                            // had none, nothing is deleted.
                            if (!returnFarmGroup.CompanyId.IsNullOrEmpty())
                            {
                                // Deleting the links uses the company id read before the update,
                                // which the assignments above never changed.
                                using (sqlCommand = connection.CreateSqlCommand(sqlDeleteThird_FarmGroup))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", returnFarmGroup.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldCompanyId", returnFarmGroup.CompanyId));

                                    sqlCommand.ExecuteNonQuery();
                                }

                                // This runs after the link deletion and passes the proposed
                                // company as @NewCompanyId, so the filter entries of the new
                                // company survive.
                                using (sqlCommand = connection.CreateSqlCommand(sqlDeleteDefaultFilterSettings_Farm))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", returnFarmGroup.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewCompanyId", proposedFarmGroup.CompanyId));

                                    sqlCommand.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Insert a new manager company
                        if (!proposedFarmGroup.Id.IsNullOrEmpty())
                        {
                            // The insert branch is reached when no row matched. For MAE this means
                            // the domain had no farm group with a non-empty id; otherwise it means
                            // the proposed id did not exist.
                            using (SqlCommand sqlCommandInsert = connection.CreateSqlCommand(sqlInsertFarmGroupStatement))
                            {
                                sqlCommandInsert.Parameters.Clear();
                                sqlCommandInsert.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", proposedFarmGroup.Id));
                                sqlCommandInsert.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", proposedFarmGroup.Name, false));
                                sqlCommandInsert.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", proposedFarmGroup.CompanyId));
                                sqlCommandInsert.Parameters.Add(SqlQueryService.CreateStringParameter("@CustomerId", proposedFarmGroup.CustomerId, false));
                                sqlCommandInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@OrganismClientKindId", (int?)(proposedFarmGroup.OrganismClientKind) != 0 ? (int?)proposedFarmGroup.OrganismClientKind : null));
                                sqlCommandInsert.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                sqlCommandInsert.ExecuteNonQuery();

                                // The returned object takes the proposed values only after
                                // ExecuteNonQuery has returned; OrganismClientKind is not among
                                // the fields copied here.
                                returnFarmGroup.Id = proposedFarmGroup.Id;
                                returnFarmGroup.Name = proposedFarmGroup.Name;
                                returnFarmGroup.CompanyId = proposedFarmGroup.CompanyId;
                                returnFarmGroup.CustomerId = proposedFarmGroup.CustomerId;
                            }
                        }
                        else
                        {
                            // This is a plain Exception, not a SqlException, so the catch below
                            // does not handle it: it leaves the method, the scope is disposed
                            // without Complete, and the finally block still releases the
                            // connection.
                            throw new Exception("Can't create a group null or empty Id");
                        }
                    }

                    // Completion also depends on violations recorded by the filter update call and
                    // on any that were already in a result passed by the caller.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    // SQL errors from any of the statements are recorded rather than thrown, and
                    // the skipped Complete rolls back every update made in this scope.
                    new SqlDataExceptionHandlerFarm().Analyze(sqlException, businessResult);
                }
                finally
                {
                    // Close the database connection
                    DalHelper.DisposeConnectLocal(connection, connect);
                }
            }

            // In the update branch the returned object holds the values read before the updates,
            // not the proposed ones; in the insert branch it holds the proposed values.
            return returnFarmGroup;
        }

        /// <summary>
        /// Gets the farm count for the specified farm group
        /// </summary>
        /// <param name="farmGroupIds">The farm group ids</param>
        /// <returns>A business result holding the farm count</returns>
        public static BusinessResult<int> GetFarmCount(IEnumerable<Guid> farmGroupIds)
        {
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");

            // The count and any errors travel back to the caller in this result object; no
            // exception handler parameter is exposed to the caller.
            BusinessResult<int> businessResult = new BusinessResult<int>();

            // The session is built around the business result and uses the generic SQL exception
            // handler; it is completed only when the result reports success.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Farms are counted by membership in the id table, so a repeated group id is not
                // counted twice. For example, groups A (3 farms) and B (2 farms) give 5, and the
                // list A, A, B also gives 5.
                var sqlQueryStatement = @"
                    SELECT COUNT(*)
                    FROM PV.Farm F
                    WHERE
                        F.DomainId = @DomainId
                        AND F.FarmGroupId IN (SELECT Id FROM @FarmGroupIds);";

                using (var command = dataAccessSession.CreateSqlCommand(sqlQueryStatement))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The ids are passed as a table-valued parameter, which is why the query
                    // selects Id from @FarmGroupIds.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));

                    using (var result = command.ExecuteScalar())
                    {
                        // COUNT(*) always returns one row, so an empty id list or unmatched ids
                        // yield 0 rather than no value.
                        businessResult.Value = result.CommandResultAsInt.Value;
                    }
                }

                // When the result reports a failure, the session is disposed without Complete.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            // Callers read the count from Value after checking the success state.
            return businessResult;
        }

        /// <summary>
        /// Gets Farm concept from Farm Ids list.
        /// </summary>
        /// <param name="tableName">Concept table name</param>
        /// <param name="idName">Id column data</param>
        /// <param name="farmIds">The farm ids</param>
        /// <param name="connect">Connect object with database's informations</param>
        /// <param name="businessResult">Result of the query</param>
        /// <returns>The concept ids list result of the query</returns>
        private static List<Guid> GetFarmConceptIds(string tableName, string idName, List<Guid> farmIds, Connect connect, BusinessResult businessResult)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(idName, "idName");
            // A null list is rejected up front; an empty list reaches the query and gives an empty
            // result.
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");

            // CommandText
            string sqlQueryStatement;
            SqlCommand sqlCommand;

            // Intialize returned entity
            List<Guid> conceptIds = new List<Guid>();

            SqlDataReader sqlDataReader;
            Connect connection;

            // The scope is completed only when the caller's result has no violations, even though
            // the command only reads.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connection = DalHelper.GetConnectLocal(connect);

                // The column and table names are spliced into the text because SQL parameters
                // cannot stand for identifiers; the table must have FarmId and DomainId columns,
                // and idName is read back under the alias Id.
                sqlQueryStatement = @"SELECT " + idName + @" as Id
                                    FROM " + tableName + @"
                                    WHERE " + tableName + @".FarmId IN (SELECT Id FROM @farmIds)
                                    AND " + tableName + @".DomainId = @DomainId;";

                // Create sqlCommand with the current connection
                using (sqlCommand = connection.CreateSqlCommand(sqlQueryStatement))
                {
                    // Clear command parameters
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The parameter name must match the @farmIds reference in the query text built
                    // above.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIds", farmIds));

                    // Go through the result list
                    using (sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            // No DISTINCT is used, so one concept id linked to several of the
                            // listed farms appears once per matching row.
                            conceptIds.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id"));
                        }
                    }
                }

                // The connection is released before the scope is completed.
                DalHelper.DisposeConnectLocal(connection, connect);

                if (!businessResult.HasViolations())
                {
                    // When a violation is present, the scope is disposed uncompleted, but the ids
                    // already read are still returned.
                    transaction.Complete();
                }
            }

            // Return result
            return conceptIds;
        }

        /// <summary>
        /// Gets Farm group concept from Farm group Ids list.
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <param name="idName">Id column data</param>
        /// <param name="farmGroupIds">The farm group ids</param>
        /// <param name="connect">Connect object with database's informations</param>
        /// <param name="businessResult">Result of the query</param>
        /// <returns>The concept ids list result of the query</returns>
        private static List<Guid> GetFarmGroupConceptIds(string tableName, string idName, List<Guid> farmGroupIds, Connect connect, BusinessResult businessResult)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(idName, "idName");
            // A null group list is rejected; an empty list gives an empty result without any
            // error.
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");

            // CommandText
            string sqlQueryStatement;
            SqlCommand sqlCommand;

            // Intialize returned entity
            List<Guid> conceptIds = new List<Guid>();

            SqlDataReader sqlDataReader;
            Connect connection;

            // This follows the same pattern as GetFarmConceptIds, filtering on FarmGroupId instead
            // of FarmId.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connection = DalHelper.GetConnectLocal(connect);

                // The table named by tableName must expose FarmGroupId and DomainId columns;
                // idName becomes the Id column that is read below.
                sqlQueryStatement = @"SELECT " + idName + @" as Id
                                    FROM " + tableName + @"
                                    WHERE " + tableName + @".FarmGroupId IN (SELECT id FROM @farmGroupIds)
                                    AND " + tableName + @".DomainId = @DomainId;";

                // Create sqlCommand with the current connection
                using (sqlCommand = connection.CreateSqlCommand(sqlQueryStatement))
                {
                    // Clear command parameters
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The parameter name must match the @farmGroupIds reference in the query text.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmGroupIds", farmGroupIds));

                    // Go through the result list
                    using (sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            // Rows are not deduplicated, so an id that matches several listed
                            // groups is returned once for each match.
                            conceptIds.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id"));
                        }
                    }
                }

                // The connection is released before the completion check, in the same order as in
                // GetFarmConceptIds.
                DalHelper.DisposeConnectLocal(connection, connect);

                if (!businessResult.HasViolations())
                {
                    // Completion depends only on the violations already present in the result
                    // passed by the caller.
                    transaction.Complete();
                }
            }

            // Return result
            return conceptIds;
        }
    }
}
