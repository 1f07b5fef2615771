/*
 * Static read-only queries that customer migration uses to check what already exists in the PV and
 * country tables: country code lookup, converter presence, business log counts, farms with plots
 * by SIRET or name, folder filtering and the default projection system. Most methods open their
 * own connection inside a new RequiresNew transaction scope. They bind parameters, read a scalar
 * or the first row, and turn a SqlException into errors on a BusinessResult while still completing
 * the scope. Only GetDefaultProjectionSystemCode runs on a connection supplied by the caller, and
 * it completes its session only on success. The methods share no state, so they can be called in
 * any order.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Migration;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Migration
{
    /// <summary>
    /// Every method except GetDefaultProjectionSystemCode repeats the same shape: a new RequiresNew
    /// scope, then a new Connect, then a try around the commands. Any exception other than
    /// SqlException leaves the method before scope.Complete, so the scope is disposed without
    /// completing.
    /// </summary>
    public static class CustomerMigrationDalService
    {
        /// <summary>
        /// Gets the country code iso.
        /// </summary>
        public static BusinessResult<string> GetCountryCodeIso(string countryIsoCode3)
        {
            // On a SqlException, errors land here and Value is still set at the end, so callers
            // must check the errors as well as Value.
            BusinessResult<string> businessResult = new BusinessResult<string>();
            // Stays string.Empty when the query throws a SqlException, and becomes null when the
            // query returns no row.
            string isoAlpha2 = string.Empty;

            //SQL Query
            var query = "select iw.Country.Id from iw.Country where iw.Country.IsoAlpha3 = @CodeIso3";

            // RequiresNew keeps this lookup out of any ambient transaction the caller may hold.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            // Clear is harmless on a freshly created command and keeps the same
                            // shape as the other methods.
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeIso3", countryIsoCode3, false));
                            // ExecuteScalar returns the Id column of the first row, the
                            // two-letter ISO code (PV_System.Country.Code joins on it), or null
                            // when no country matches, in which case Value is null.
                            isoAlpha2 = (string)command.ExecuteScalar();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // Analyze records the SQL failure on businessResult instead of rethrowing,
                        // so the method still returns normally.
                        new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }

                    // Complete is reached after a handled SqlException too; the scope only holds a
                    // SELECT, so completing it commits nothing.
                    scope.Complete();
                }
            }
            businessResult.Value = isoAlpha2;
            return businessResult;
        }

        /// <summary>
        /// Determines whether [has converter] [the specified converter].
        /// </summary>
        public static BusinessResult<bool> HasConverter(Guid converterId)
        {
            // Value ends up false both when no converter matches and when the query fails with a
            // SqlException.
            BusinessResult<bool> businessResult = new BusinessResult<bool>();
            bool hasConverter = false;

            //SQL Query
            var query = @"SELECT count(1) 
                            FROM PV.IEConverter 
                            WHERE DomainId = @DomainId
                            AND Id = @ConverterId 
                            AND DLL IS NOT NULL";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            // The domain parameter comes from a helper and is bound to @DomainId,
                            // so the lookup is scoped to the current domain.
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ConverterId", converterId));
                            // count(1) is an int, so the cast holds. The test is == 1 rather than
                            // > 0, so a count of 0 gives false, and so would any count above one.
                            hasConverter = (int)command.ExecuteScalar() == 1;
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }

                    scope.Complete();
                }
            }

            businessResult.Value = hasConverter;
            return businessResult;
        }

        /// <summary>
        /// Determines whether [has migration error] [the specified task log] ([has migration error] [the specified error list]).
        /// </summary>
        /// <param name="taskLogId">The task log identifier.</param>
        /// <param name="nbExecutedMigration">The nb executed migration.</param>
        /// <returns>
        ///   <c>true</c> if [has migration error] [the specified task log] ([has migration error] [the specified error list]); otherwise, <c>false</c>.
        /// </returns>
        public static bool HasMigrationError(Guid taskLogId, int nbExecutedMigration)
        {
            // Starts true so that a SqlException, whose errors are collected into a local result
            // that is then discarded, is reported as an error found.
            bool errorFound = true;
            // This result exists only to receive the SqlException analysis and is never returned.
            BusinessResult businessResult = new BusinessResult();

            //SQL Query
            var query = @"SELECT count(*) 
                            FROM PV.TaskPVBusinessLog 
                            WHERE DomainId = @DomainId 
                            AND TaskPVLogId = @taskLogId";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@taskLogId", taskLogId));
                            // The answer is true only when there are more log rows than executed
                            // migrations. With nbExecutedMigration = 3, a count of 3 gives false
                            // and a count of 4 gives true.
                            errorFound = (int)command.ExecuteScalar() > nbExecutedMigration;
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }

                    scope.Complete();
                }
            }

            // Only the flag is returned; the caller cannot tell a counted error from a failed
            // query.
            return errorFound;
        }



        /// <summary>
        /// Gets the farm with plot already exist with sirets.
        /// </summary>
        public static BusinessResult<List<Exploitation>> GetFarmsWithPlotAlreadyRecordedWithSirets(List<Exploitation> exploitations)
        {
            // Value holds the matching exploitations and errors holds one Unicity entry for each
            // of them, so the two lists match item for item.
            BusinessResult<List<Exploitation>> businessResult = new BusinessResult<List<Exploitation>>();
            List<Exploitation> farmsWithPlotAlreadyExist = new List<Exploitation>();

            //SQL Query
            var query = @"  IF EXISTS ( SELECT  1
                                FROM	    PV.Farm
                                INNER JOIN  PV.Plot ON (PV.Plot.FarmId = PV.Farm.FarmId and PV.Plot.DomainId = PV.Farm.DomainId)                            
                                INNER JOIN	PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)                            
                                WHERE	    PV.Third.NationalIdentification = @Siret
                                AND		    PV.Farm.DomainId = @DomainId) 
                                SELECT 1 
                                ELSE SELECT 0";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();
                       
                        // One round trip per exploitation over the one open connection. An empty
                        // list returns an empty Value and no errors.
                        foreach (var exploitation in exploitations)
                        {
                            // A new command is created for each item, so the Clear before adding
                            // parameters starts from an empty collection.
                            using (SqlCommand command = connect.CreateSqlCommand(query))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Siret", exploitation.Siret, false));
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // The IF/ELSE always yields exactly one int row, so the cast from
                                // ExecuteScalar holds whenever the query runs.
                                int result = (int)command.ExecuteScalar();

                                if (result == 1)
                                {
                                    farmsWithPlotAlreadyExist.Add(exploitation);
                                    // The lambda captures this iteration's exploitation, so each
                                    // error points to the item that was found.
                                    businessResult.AddError(() => exploitation, BusinessErrorKindsPV.EntityRef.Unicity, "Farm with plot already exists in the database.");
                                }
                            }
                        }


                    }
                    catch (SqlException sqlException)
                    {
                        // A failure part way through keeps the matches found so far, and Value
                        // below returns that partial list next to the SQL error.
                        new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }

                    scope.Complete();
                }
            }

            businessResult.Value = farmsWithPlotAlreadyExist;
            return businessResult;
        }

        /// <summary>
        /// Gets the farm with plot already exist with names.
        /// </summary>
        public static BusinessResult<List<Exploitation>> GetFarmsWithPlotAlreadyRecordedWithNames(List<Exploitation> exploitations)
        {
            // Same flow as the SIRET variant, but the match is on the Third's name.
            BusinessResult<List<Exploitation>> businessResult = new BusinessResult<List<Exploitation>>();
            List<Exploitation> farmsWithPlotAlreadyExist = new List<Exploitation>();

            //SQL Query
            var query = @"  IF EXISTS ( SELECT  1
                            FROM	    PV.Farm
                            INNER JOIN  PV.Plot ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Plot.DomainId = PV.Farm.DomainId)
                            INNER JOIN	PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)                            
                            WHERE	    PV.Third.Name = @Name
                            AND		    PV.Farm.DomainId = @DomainId)
                            SELECT 1
                            ELSE SELECT 0";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        // Each exploitation is checked separately, so duplicate names in the input
                        // produce duplicate entries and errors.
                        foreach (var exploitation in exploitations)
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(query))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", exploitation.Name, false));
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // The IF/ELSE query always returns one int, so the cast holds
                                // whenever the query runs.
                                int result = (int)command.ExecuteScalar();

                                if (result == 1)
                                {
                                    farmsWithPlotAlreadyExist.Add(exploitation);
                                    businessResult.AddError(() => exploitation, BusinessErrorKindsPV.EntityRef.Unicity, "Farm with plot already exists in the database.");
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }

                    scope.Complete();
                }
            }

            // Value holds the matches found before any SqlException; errors hold one Unicity entry
            // per match plus any SQL error.
            businessResult.Value = farmsWithPlotAlreadyExist;
            return businessResult;
        }

        /// <summary>
        /// Get Folder filter
        /// </summary>
        /// <param name="folders">List of folder</param>
        /// <param name="application">The application</param>
        /// <returns>List of folders filter</returns>
        public static BusinessResult<List<Common.Migration.Folder>> GetFolderFilter(List<Common.Migration.Folder> folders, ApplicationToMigrateKind application)
        {
            // The input list is filtered in place and returned as Value, so the caller's list
            // itself loses removed folders.
            BusinessResult<List<Common.Migration.Folder>> businessResult = new BusinessResult<List<Common.Migration.Folder>>();
            // Collects exploitations whose SIRET already has a farm with plots. It is filled
            // across all folders and never reset between folders.
            List<Exploitation> exploitationsExisting = new List<Exploitation>();
            // Removal from folders is deferred until after the loop, because removing while the
            // foreach is running would invalidate its enumerator.
            List<Folder> foldersRemove = new List<Folder>();

            //SQL Query
            var query = @"IF EXISTS (SELECT  1 as ResultCode
                                            FROM	    PV.Farm
                                            INNER JOIN	PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)                            
                                            WHERE	    PV.Third.NationalIdentification = @Siret
                                            AND		    PV.Farm.DomainId = @DomainId) 
                                    BEGIN 
                                        IF EXISTS (SELECT  2 as ResultCode
                                        FROM	    PV.Farm
                                        INNER JOIN  PV.Plot ON (PV.Plot.FarmId = PV.Farm.FarmId and PV.Plot.DomainId = PV.Farm.DomainId)                            
                                        INNER JOIN	PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)                            
                                        WHERE	    PV.Third.NationalIdentification = @Siret
                                        AND		    PV.Farm.DomainId = @DomainId)    
							SELECT 2 as ResultCode
							ELSE SELECT 1 as ResultCode							
                            END;";


            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        foreach (var folder in folders)
                        {
                            // Folders without an exploitation list are skipped for the query and
                            // left untouched by the IGC filter.
                            if (folder.Exploitations != null)
                            {
                                foreach (var exploitation in folder.Exploitations)
                                {
                                    using (SqlCommand command = connect.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Siret", exploitation.Siret, false));
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        using (SqlDataReader reader = command.ExecuteReader())
                                        {
                                            // Read fails only when the SIRET has no farm in the
                                            // domain, because the outer IF then produced no row.
                                            if (reader.Read())
                                            {
                                                // Code 2 means the farm already has plots, so the
                                                // exploitation is marked as existing and an error is
                                                // recorded for it.
                                                if (reader.GetInt32(0) == 2)
                                                {
                                                    exploitationsExisting.Add(exploitation);
                                                    businessResult.AddError(() => exploitation, BusinessErrorKindsPV.EntityRef.Unicity, "Farm with plot already exists in the database.");

                                                }
                                                // IsFarmInDomain is set again for every
                                                // exploitation, so the folder keeps the value from
                                                // its last exploitation. For example, if the last
                                                // SIRET is unknown, the folder ends up false even
                                                // when earlier ones matched.
                                                folder.IsFarmInDomain = true;
                                            }
                                            else
                                            {
                                                folder.IsFarmInDomain = false;
                                            }
                                        }     
                                    }
                                }
                            }


                            // Only IGC migrations drop exploitations whose farm already has plots;
                            // other applications keep the folder unchanged and rely on the
                            // recorded errors.
                            if (application == ApplicationToMigrateKind.IGC && folder.Exploitations != null)
                            {
                                // Because exploitationsExisting holds matches from earlier folders
                                // too, each of them is looked up in this folder. FirstOrDefault
                                // returns null when the folder has no such SIRET, and Remove(null)
                                // then finds nothing to remove.
                                foreach (Exploitation exp in exploitationsExisting)
                                {
                                    // Only the first exploitation with an equal SIRET is removed
                                    // on each pass, using ordinal string comparison.
                                    folder.Exploitations.Remove(folder.Exploitations.FirstOrDefault(item => string.Equals(item.Siret, exp.Siret)));
                                }

                                // A folder whose exploitations were all removed is queued so it
                                // can be dropped from the result.
                                if (folder.Exploitations != null && folder.Exploitations.Count == 0)
                                {
                                    foldersRemove.Add(folder);
                                }
                            }
                        }

                        // The empty IGC folders are removed only after every folder has been
                        // processed, so the outer foreach is not disturbed.
                        foreach (Folder f in foldersRemove)
                        {
                            folders.Remove(f);
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // On a SqlException the remaining folders are neither checked nor
                        // filtered, and folders is returned in its partly processed state.
                        new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }

                    scope.Complete();
                }
            }

            businessResult.Value = folders;
            return businessResult;
        }

        /// <summary>
        /// Determines whether [has plot for this domain].
        /// </summary>
        internal static BusinessResult<bool> HasPlotForThisDomain()
        {
            // Internal, unlike the rest, so only code in this assembly can ask whether the current
            // domain has plots.
            BusinessResult<bool> businessResult = new BusinessResult<bool>();

            // Preset to false so that a SqlException leaves the answer as no plots, with the error
            // on the result.
            businessResult.Value = false;
            //SQL Query
            var query = @"  IF EXISTS ( SELECT 1 FROM PV.PLOT WHERE PV.Plot.DomainId= @DomainId)
                            SELECT 1
                            ELSE SELECT 0";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            int result = (int)command.ExecuteScalar();

                            if (result == 1)
                            {
                                businessResult.Value = true;
                            }
                            
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }

                    scope.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Get default projection system code
        /// </summary>
        /// <param name="countryIsoCode3">The country iso code 3</param>
        /// <param name="connect">The connection of domain</param>
        /// <returns>Projection system code for this country</returns>
        public static BusinessResult<int> GetDefaultProjectionSystemCode(string countryIsoCode3, ConnectBase connect)
        {
            // On no match Value keeps default(int), which is 0, while IsSuccess stays true, so 0
            // must be read as no default system found.
            BusinessResult<int> businessResult = new BusinessResult<int>();

            // The session works on the caller's connection and reports data errors into
            // businessResult through the generic handler type.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Goes from the ISO alpha-3 code through IW.Country and PV_System.Country to the
                // managed country's spatial reference systems, keeping only the one flagged as
                // default.
                var query = @"SELECT mcsrs.SpatialReferenceSystemId as srsId
                                FROM PV_System.ManagedCountry_SRS mcsrs
                                INNER JOIN PV_System.Country pc on pc.ManagedCountryId = mcsrs.ManagedCountryId
	                            INNER JOIN IW.Country c on pc.Code = c.Id
                                WHERE mcsrs.IsDefaultValue = 1
                                AND c.IsoAlpha3 = @IsoCode3";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@IsoCode3", countryIsoCode3, false));

                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is read, so if several defaults were flagged for one
                        // country, the one returned depends on row order.
                        if (reader.Read())
                        {
                            // Reads srsId by column name, as named by the alias in the query.
                            businessResult.Value = reader.GetValue<int>("srsId");
                        }
                    }
                }

                // The session is completed only when no error was recorded, so a failed lookup
                // does not complete it.
                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;
        }
    }
}
