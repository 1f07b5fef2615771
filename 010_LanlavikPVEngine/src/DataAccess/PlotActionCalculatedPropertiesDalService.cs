/*
 * Loads plot action data for printing as DataTables by running parameterized SQL against the PV
 * schema. There is one method per kind of information: farm laborers with a ROPO number,
 * agronomists with their approval number, and summed seed quantities per action and support. Each
 * method copies the optional filter ids into Guid locals and builds a base query. It appends an
 * AND condition and a matching parameter only for each id that is set, then runs the query in a
 * TransactionScope on a connection obtained from DalHelper. The infoLevel argument must equal the
 * level the method handles; otherwise no query runs and null is returned.
 */
namespace Lanlavik.PV.Engine.DataAccess
{
    using Lanlavik.Data;
	using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.Printing;
	using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.Progiciel.Data;
    using Microsoft.Data.SqlClient;
    using System;
	using System.Data;
    using System.Data.Common;
    using System.Transactions;

	/// <summary>
	/// Stateless static class. The methods share no fields, so each can be called on its own and in
	/// any order.
	/// </summary>
	public static class PlotActionCalculatedPropertiesDalService
	{

        #region Load methods

        /// <summary>
        ///  Chargement des données des plotActionCalculatedProperties
        /// </summary>
        /// <param name="filter">Filtre d'impression</param>
        /// <param name="connect">Connexion à la base de donnée</param>
        /// <param name="infoLevel">Information à charger</param>
        /// <param name="businessResult">Classe permettant de renvoyer des informations</param>
        /// <returns>Un DataTable contenant les informations ou null</returns>
        public static DataTable LoadFarmLaborWithCertificate(PlotActionCalculatedPropertiesPrintingFilter filter, Connect connect, PlotActionCalculatedPlotInfoLevel infoLevel, BusinessResult businessResult)
        {
            //Null Parameter Check
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Declared before the try so the finally block can pass it to DisposeConnectLocal even
            // when GetConnectLocal threw and it is still null.
            Connect connectLocal = null;

            // The base query stops inside the WHERE clause so that optional filters can be
            // appended with AND. The GROUP BY and ORDER BY are added afterwards. MIN(SupportOrder)
            // is aliased Minimum so the appended ORDER BY can sort on it. The IS NOT NULL test
            // keeps only thirds whose FarmLabor row carries a ROPO number.
            const string selectCommand =
                @"
								SELECT
									PV.Third.Name,
									PV.Third.FirstName,
									MIN(PV.ActionSupport_Third.SupportOrder)    AS Minimum,
                                    PV.FarmLabor.ROPONumber                     AS ROPONumber,
                                    PV.ActionSupport_Third.ActionId             AS ACTION_ID,
                                    PV.ActionSupport_Third.SupportId            AS SUPPORT_ID
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
                                    LEFT OUTER JOIN PV.FarmLabor ON (PV.FarmLabor.FarmLaborId = PV.Third.Id AND PV.FarmLabor.DomainId = PV.Third.DomainId)
								WHERE
									PV.Third.DomainId = @DomainId 
                                    AND PV.FarmLabor.ROPONumber IS NOT NULL";

			// Guid.Empty means the filter is not set. For such an id, both the SQL condition and
			// its parameter are left out below.
			Guid supportId = Guid.Empty;
			Guid actionId = Guid.Empty;
			if (filter.SupportId.HasValue) { supportId = filter.SupportId.Value; }
			if (filter.ActionId.HasValue) { actionId = filter.ActionId.Value; }

            // A local BusinessResult is created so that the exception handler always has a target.
            // The caller does not see its messages, because the reassignment only changes the
            // local parameter.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option depends on the connect argument passed in. Complete is called
            // before each successful exit. If an exception leaves the using block, the scope is
            // disposed without Complete and the work is not committed.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
            	try
            	{
                    // Obtained inside the try so that the finally block releases it on every path,
                    // including returns and rethrows.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // For any other infoLevel, the query is skipped entirely and the method ends
                    // by returning null.
                    if (infoLevel == PlotActionCalculatedPlotInfoLevel.FarmLaborWithCertificate)
                    {
                        
                        string query = selectCommand;
                        // Each condition added to the text here must be matched by the parameter
                        // added under the same test further down. Otherwise the command would
                        // reference an undeclared @ActionId or @SupportId.
                        if (!GuidHelper.IsNullOrEmpty(actionId))
                        {
                            query += " AND PV.ActionSupport_Third.ActionId = @ActionId ";
                        }
                        if (!GuidHelper.IsNullOrEmpty(supportId))
                        {
                            query += " AND PV.ActionSupport_Third.SupportId = @SupportId ";
                        }

                        // GROUP BY must come after all optional WHERE conditions, which is why it
                        // is appended last. The result is one row per third, action and support.
                        // For example, a third linked twice to the same action and support with
                        // SupportOrder 3 and 1 yields one row with Minimum 1, and the rows are
                        // sorted by that value.
                        query += " GROUP BY PV.Third.Name,PV.Third.FirstName, PV.FarmLabor.ROPONumber, PV.ActionSupport_Third.ActionId, PV.ActionSupport_Third.SupportId\r\n" +
								"\t\t\t\t\t\t\t\t\t  ORDER BY Minimum; ";
						
						DbCommand command = connectLocal.CreateSqlCommand(query);
			            // Parameters are cleared first so that only the domain id and the filters
			            // added below are bound.
			            command.Parameters.Clear();
			            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			            
			            if (!GuidHelper.IsNullOrEmpty(actionId))
                        {
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                        }
                        if (!GuidHelper.IsNullOrEmpty(supportId))
                        {
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                        }
                        

			            try
			            {
				            // Execution and loading share this inner try so that a SqlException
				            // raised while reading is analyzed into businessResult before it is
				            // rethrown.
				            DbDataReader dbDataReader = command.ExecuteReader(CommandBehavior.Default);
				            // The DataTable Locale governs culture-sensitive string comparison and
				            // sorting on the table, so it follows the current culture of the
				            // calling thread.
				            DataTable dataTable = new DataTable() { Locale = System.Globalization.CultureInfo.CurrentCulture };
				            // Load consumes every row from the reader. Complete is called only
				            // afterwards, so the scope commits on dispose only when the whole
				            // result was read.
				            dataTable.Load(dbDataReader);
				            dbDataReader.Close();
				            transaction.Complete();
				            return dataTable;
			            }
			            catch (SqlException exception)
			            {
				            SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
				            sqlDataExceptionHandler.Analyze(exception, businessResult);
				            throw;
			            }
                    }
                    // Reached only when infoLevel did not match. The scope is completed even
                    // though no command ran.
                    transaction.Complete();
            	}
            	catch (SqlException exception)
            	{
			        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
			        sqlDataExceptionHandler.Analyze(exception, businessResult);
			        throw;
            	}
            	finally
            	{
            		// Runs on return, on rethrow and on the null path alike, releasing the
            		// connection that GetConnectLocal provided.
            		DalHelper.DisposeConnectLocal(connectLocal, connect);
            	}
            }

			// Returned only when infoLevel differs from FarmLaborWithCertificate, so callers must
			// handle null.
			return null;
        }

        /// <summary>
        ///  Chargement des données des plotActionCalculatedProperties
        /// </summary>
        /// <param name="filter">Filtre d'impression</param>
        /// <param name="connect">Connexion à la base de donnée</param>
        /// <param name="infoLevel">Information à charger</param>
        /// <param name="businessResult">Classe permettant de renvoyer des informations</param>
        /// <returns>Un DataTable contenant les informations ou null</returns>
        public static DataTable LoadAgronomist(PlotActionCalculatedPropertiesPrintingFilter filter, Connect connect, PlotActionCalculatedPlotInfoLevel infoLevel, BusinessResult businessResult)
        {
            //Null Parameter Check
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal = null;

            // Returns one row per action and support pair whose action has an agronomist third in
            // the domain. ApprovalNumber comes from a left join and is null when the agronomist
            // has no ExternalThird row. Unlike the farm labor query, there is no grouping or
            // ordering.
            const string selectCommand =
                @"
								SELECT 
                                	T.Name,
                                    T.FirstName,
                                	ET.ApprovalNumber,
                                	A.Id            AS ACTION_ID,
                                    ASu.SupportId   AS SUPPORT_ID
                                FROM
                                	PV.Action A
                                	INNER JOIN PV.ActionSupport ASu ON ASu.ActionId = A.Id AND ASu.DomainId = A.DomainId
                                	INNER JOIN PV.Third T ON T.Id = A.AgronomistThirdId AND T.DomainId = A.DomainId
                                	LEFT OUTER JOIN PV.ExternalThird ET ON ET.ExternalThirdId = T.Id AND ET.DomainId = T.DomainId
                                WHERE
                                	T.DomainId = @DomainId
                                	AND A.AgronomistThirdId IS NOT NULL ";

			// Empty ids mean the filter is not set, as in LoadFarmLaborWithCertificate.
			Guid supportId = Guid.Empty;
			Guid actionId = Guid.Empty;
			if (filter.SupportId.HasValue) { supportId = filter.SupportId.Value; }
			if (filter.ActionId.HasValue) { actionId = filter.ActionId.Value; }

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
            	try
            	{
                    // Obtained inside the try so the finally block always releases it.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // Any other infoLevel skips the query and leads to the null return.
                    if (infoLevel == PlotActionCalculatedPlotInfoLevel.Agronomist)
                    {
                        
                        string query = selectCommand;
                        if (!GuidHelper.IsNullOrEmpty(actionId))
                        {
                            query += " AND A.Id = @ActionId ";
                        }
                        if (!GuidHelper.IsNullOrEmpty(supportId))
                        {
                            // This condition ends the statement with a semicolon, so it must
                            // remain the last text appended to the query.
                            query += " AND ASu.SupportId = @SupportId;";
                        }
                        
						// Only the placeholders whose conditions were appended above receive
						// parameters, and the domain id is always bound.
						DbCommand command = connectLocal.CreateSqlCommand(query);
			            command.Parameters.Clear();
			            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			            
			            if (!GuidHelper.IsNullOrEmpty(actionId))
                        {
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                        }
                        if (!GuidHelper.IsNullOrEmpty(supportId))
                        {
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                        }
                        

			            try
			            {
				            // Reading the result and completing the scope follow the same order as
				            // in LoadFarmLaborWithCertificate: load all rows, close the reader,
				            // then call Complete.
				            DbDataReader dbDataReader = command.ExecuteReader(CommandBehavior.Default);
				            DataTable dataTable = new DataTable() { Locale = System.Globalization.CultureInfo.CurrentCulture };
				            dataTable.Load(dbDataReader);
				            dbDataReader.Close();
				            transaction.Complete();
				            return dataTable;
			            }
			            catch (SqlException exception)
			            {
				            SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
				            sqlDataExceptionHandler.Analyze(exception, businessResult);
				            throw;
			            }
                    }
                    // Reached only for a non-matching infoLevel, after which null is returned.
                    transaction.Complete();
            	}
            	catch (SqlException exception)
            	{
			        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
			        sqlDataExceptionHandler.Analyze(exception, businessResult);
			        throw;
            	}
            	finally
            	{
            		DalHelper.DisposeConnectLocal(connectLocal, connect);
            	}
            }

			// Null signals that infoLevel was not Agronomist.
			return null;
        }

        /// <summary>
        ///  Chargement des données des plotActionCalculatedProperties
        /// </summary>
        /// <param name="filter">Filtre d'impression</param>
        /// <param name="connect">Connexion à la base de donnée</param>
        /// <param name="infoLevel">Information à charger</param>
        /// <param name="businessResult">Classe permettant de renvoyer des informations</param>
        /// <returns>Un DataTable contenant les informations ou null</returns>
        public static DataTable LoadSeedQuantites(PlotActionCalculatedPropertiesPrintingFilter filter, Connect connect, PlotActionCalculatedPlotInfoLevel infoLevel, BusinessResult businessResult)
        {
            //Null Parameter Check
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal = null;

            // Sums each supply quantity divided by its unit's Conversion, grouped by action,
            // support and unit symbol. For example, two seed rows of 6000 and 3000 with Conversion
            // 1000 under the same unit give SEED_QUANTITY 9 (6 + 3). Supplies in different units
            // produce separate rows for the same pair. The inner join on Plot keeps only supports
            // that are plots, and only the Seed supply category is counted.
            const string selectCommand =
                @"SELECT
                                        SUM(PV.ActionSupport_Supply.Quantity  / PV.Unit.Conversion)   as SEED_QUANTITY,
                                        PV.Unit.Symbol                          as SEED_UNIT,
										PV.ActionSupport_Supply.ActionId        as ACTION_ID,
										PV.ActionSupport_Supply.SupportId       as SUPPORT_ID    
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot  ON ( PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
                                        INNER JOIN PV.Unit ON PV.Supply.UnitId = PV.Unit.Id
									WHERE 
										PV.ActionSupport_Supply.DomainId = @DomainId 
										AND
										PV_System.SupplyCategory.Id = @SupplyCategoryId ";

			// Three optional filters are used here: action, plot and harvest year. Empty means not
			// set.
			Guid actionId = Guid.Empty;
			Guid plotId = Guid.Empty;
			Guid harvestYearId = Guid.Empty;
			if (filter.ActionId.HasValue) { actionId = filter.ActionId.Value; }
			if (filter.PlotId.HasValue) { plotId = filter.PlotId.Value; }
			if (filter.HarvestYearId.HasValue) { harvestYearId = filter.HarvestYearId.Value; }

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
            	try
            	{
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    
                    if (infoLevel == PlotActionCalculatedPlotInfoLevel.SeedQuantites)
                    {
                        
                        string query = selectCommand;
                        // The plot condition tests the joined Plot row, so it narrows the results
                        // to supplies applied on that plot's support.
                        if (!GuidHelper.IsNullOrEmpty(filter.PlotId))
                        {
                            query += 
                                @"
										AND 
										PV.Plot.Id = @PlotId ";
                        }
                        if (!GuidHelper.IsNullOrEmpty(actionId))
                        {
                            query += 
                                @"
										AND 
										PV.Action.Id = @ActionId ";
                        }
                        if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                        {
                            query += 
                                @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                        }

                        // The status condition and the GROUP BY are always appended last, after
                        // every optional filter. As a result, only actions in the Validated status
                        // are summed.
                        query += 
                            @"   AND 
										PV.Action.ActionStatusId = @ActionStatusId
									GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId, PV.Unit.Symbol ";
						
						DbCommand command = connectLocal.CreateSqlCommand(query);
			            command.Parameters.Clear();
			            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			            // The category id comes from the string value of the Seed enum member,
			            // parsed with the invariant culture. A non-numeric value would throw a
			            // FormatException, which neither SqlException handler catches; the finally
			            // block still releases the connection.
			            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Supply.SupplyCategories.Seed), System.Globalization.CultureInfo.InvariantCulture)));
			            // Converted the same way from the Validated action status, to match
			            // @ActionStatusId in the always-appended condition.
			            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", Convert.ToInt32(EnumHelperPV.StringValueOf(Lanlavik.PV.Common.Action.ActionStatuses.Validated), System.Globalization.CultureInfo.InvariantCulture)));
			            
			            if (!GuidHelper.IsNullOrEmpty(actionId))
                        {
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                        }
                        
                        // Bound under the same test as the @PlotId text above, so the placeholder
                        // and its parameter stay paired.
                        if (!GuidHelper.IsNullOrEmpty(plotId))
                        {
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                        }
                        
                        if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                        {
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        }
                        

			            try
			            {
				            // Reading the rows and then calling Complete follows the same order as
				            // the other loaders.
				            DbDataReader dbDataReader = command.ExecuteReader(CommandBehavior.Default);
				            DataTable dataTable = new DataTable() { Locale = System.Globalization.CultureInfo.CurrentCulture };
				            dataTable.Load(dbDataReader);
				            dbDataReader.Close();
				            transaction.Complete();
				            return dataTable;
			            }
			            catch (SqlException exception)
			            {
				            SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
				            sqlDataExceptionHandler.Analyze(exception, businessResult);
				            throw;
			            }
                    }
                    // Reached only when infoLevel is not SeedQuantites. The scope completes
                    // without any command having run.
                    transaction.Complete();
            	}
            	catch (SqlException exception)
            	{
			        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
			        sqlDataExceptionHandler.Analyze(exception, businessResult);
			        throw;
            	}
            	finally
            	{
            		// Releases the connection on every exit path, including the rethrown
            		// SqlException.
            		DalHelper.DisposeConnectLocal(connectLocal, connect);
            	}
            }

			// Null is returned for a non-matching infoLevel, so callers must check the result
			// before use.
			return null;
        }

        #endregion
    }
}
