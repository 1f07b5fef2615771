/*
 * Builds and runs parameterized SQL Server queries for printing data: fertilizer supply counts per
 * action and support, a chronological order number for fertilizing actions, and lists of farm
 * labor, company labor and advice rows. The three private loaders share one pattern. Each starts
 * from a fixed SELECT and appends an AND clause only when the plot, action or harvest year Guid is
 * non-empty, adding the matching parameter under the same condition. Each then copies its rows
 * into a DataTable. The public loaders instead return a live reader opened with
 * CommandBehavior.CloseConnection, so the caller consumes it and closing it closes the connection.
 * Every query is scoped by the domain id parameter, and a SqlException is analyzed into the
 * BusinessResult before being rethrown.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using PV.Engine.Entities.Printing.DalFilters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        #region private methods

        /// <summary>
        /// Get organic ferti count by filter.
        /// </summary>
        /// <param name="businessResult">businessResult.</param>
        /// <param name="connectLocal">connectLocal.</param>
        /// <param name="plotId">plotId.</param>
        /// <param name="actionId">actionId.</param>
        /// <param name="harvestYearId">harvestYearId.</param>
        /// <returns>result.</returns>
        private static DataTable LoadPlotActionOrganicFertiCount(BusinessResult businessResult, Connect connectLocal, Guid plotId, Guid actionId, Guid harvestYearId)
        {
            // The organic kinds are read from their string values and parsed as integers with the
            // invariant culture. Convert.ToInt32 throws FormatException if a kind's string value
            // is not an integer. These ids become the table-valued parameter the IN clause selects
            // from.
            List<int> supplyKindIds = new List<int> 
            { 
                Convert.ToInt32(SupplyKinds.OrganicFertilizer.StringValueOf(), CultureInfo.InvariantCulture), 
                Convert.ToInt32(SupplyKinds.OrganicAmendment.StringValueOf(), CultureInfo.InvariantCulture),
                Convert.ToInt32(SupplyKinds.Compost.StringValueOf(), CultureInfo.InvariantCulture),
                Convert.ToInt32(SupplyKinds.PotentiallyPolluting_For_MaterialsDeclaration.StringValueOf(), CultureInfo.InvariantCulture)
            };

            // One row is returned per (action, support) pair, and FERTI_SUPPLY_NUMBER counts the
            // matching supply links for that pair. For example, an action with three organic
            // supplies on one support gives a single row with count 3. The join to PV.Plot on
            // SupportId keeps only supports that belong to a plot. Only actions whose status
            // equals the ActionStatusId parameter are counted.
            StringBuilder str = new StringBuilder(
                        @"SELECT
						COUNT(PV.ActionSupport_Supply.SupplyId) as FERTI_SUPPLY_NUMBER,
						PV.ActionSupport_Supply.ActionId        as ACTION_ID,
						PV.ActionSupport_Supply.SupportId       as SUPPORT_ID
					FROM
						PV.ActionSupport_Supply  
						INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
						INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )
						INNER JOIN PV.Plot  ON ( PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
					WHERE 
						PV.ActionSupport_Supply.DomainId = @DomainId
                        AND PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindIds)
						AND 
						PV.Action.ActionStatusId = @ActionStatusId ");

            // An empty or null Guid means no filter on that column, so passing Guid.Empty for all
            // three returns every matching pair in the domain.
            if (!GuidHelper.IsNullOrEmpty(plotId))
            {
                str.Append(@"
						AND 
						PV.Plot.Id = @PlotId ");
            }

            if (!GuidHelper.IsNullOrEmpty(actionId))
            {
                str.Append(@"
						AND 
						PV.Action.Id = @ActionId ");
            }

            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                str.Append(@"
						AND 
						PV.Action.HarvestYearId = @HarvestYearId ");
            }

            str.Append(@"   
					GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ");

            // The connection is used as given and left open, because this method closes only its
            // reader. The connection stays with the caller.
            SqlCommand sqlCommand = connectLocal.CreateSqlCommand(str.ToString());
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // The SQL references @SupplyKindIds and @ActionStatusId unconditionally, so both must
            // always be supplied. An undeclared variable makes SQL Server reject the batch.
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", supplyKindIds));
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Yes)));

            // These conditions must stay identical to the ones that appended the SQL fragments.
            // Otherwise the text references a parameter that was never added.
            if (!GuidHelper.IsNullOrEmpty(plotId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
            }

            if (!GuidHelper.IsNullOrEmpty(actionId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
            }

            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
            }

            try
            {
                // DataTable.Load drains the reader, so closing the reader right after leaves a
                // detached table the caller can use without the reader.
                SqlDataReader reader = sqlCommand.ExecuteReader();
                DataTable dt = new DataTable() { Locale = CultureInfo.CurrentCulture };
                dt.Load(reader);
                reader.Close();
                return dt;
            }
            catch (SqlException ex)
            {
                // The handler records the SQL error details into businessResult. The bare throw
                // then rethrows the original exception with its stack, so callers see both the
                // recorded result and the exception.
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Get Mineral ferti count by filter.
        /// </summary>
        /// <param name="businessResult">businessResult.</param>
        /// <param name="connectLocal">connectLocal.</param>
        /// <param name="plotId">plotId.</param>
        /// <param name="actionId">actionId.</param>
        /// <param name="harvestYearId">harvestYearId.</param>
        /// <returns>result.</returns>
        private static DataTable LoadPlotActionMineralFertiCount(BusinessResult businessResult, Connect connectLocal, Guid plotId, Guid actionId, Guid harvestYearId)
        {
            // The query and filtering are the same as the organic count above; only this list of
            // mineral fertilizer kinds differs.
            List<int> supplyKindIds = new List<int> 
            { 
                Convert.ToInt32(SupplyKinds.MineralFertilizer.StringValueOf(), CultureInfo.InvariantCulture), 
                Convert.ToInt32(SupplyKinds.MiscellanousMineralFertilizer1.StringValueOf(), CultureInfo.InvariantCulture),
                Convert.ToInt32(SupplyKinds.MiscellanousMineralFertilizer2.StringValueOf(), CultureInfo.InvariantCulture),
                Convert.ToInt32(SupplyKinds.MiscellanousMineralFertilizer3.StringValueOf(), CultureInfo.InvariantCulture)
            };

            StringBuilder str = new StringBuilder(
                        @"SELECT
						COUNT(PV.ActionSupport_Supply.SupplyId) as FERTI_SUPPLY_NUMBER,
						PV.ActionSupport_Supply.ActionId        as ACTION_ID,
						PV.ActionSupport_Supply.SupportId       as SUPPORT_ID
					FROM
						PV.ActionSupport_Supply  
						INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
						INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )
						INNER JOIN PV.Plot  ON ( PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
					WHERE 
						PV.ActionSupport_Supply.DomainId = @DomainId
                        AND PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindIds)
						AND 
						PV.Action.ActionStatusId = @ActionStatusId ");

            if (!GuidHelper.IsNullOrEmpty(plotId))
            {
                str.Append(@"
						AND 
						PV.Plot.Id = @PlotId ");
            }

            if (!GuidHelper.IsNullOrEmpty(actionId))
            {
                str.Append(@"
						AND 
						PV.Action.Id = @ActionId ");
            }

            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                str.Append(@"
						AND 
						PV.Action.HarvestYearId = @HarvestYearId ");
            }

            str.Append(@"   
					GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ");

            SqlCommand sqlCommand = connectLocal.CreateSqlCommand(str.ToString());
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", supplyKindIds));
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Yes)));

            if (!GuidHelper.IsNullOrEmpty(plotId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
            }

            if (!GuidHelper.IsNullOrEmpty(actionId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
            }

            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
            }

            try
            {
                SqlDataReader reader = sqlCommand.ExecuteReader();
                DataTable dt = new DataTable() { Locale = CultureInfo.CurrentCulture };
                dt.Load(reader);
                reader.Close();
                return dt;
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Get number orders.
        /// </summary>
        /// <param name="businessResult">businessResult.</param>
        /// <param name="connectLocal">connectLocal.</param>
        /// <param name="plotId">plotId.</param>
        /// <param name="actionId">actionId.</param>
        /// <param name="harvestYearId">harvestYearId.</param>
        /// <param name="supplyKindIds">supplyKindIds.</param>
        /// <returns>result.</returns>
        private static DataTable LoadPlotActionOrderNumberFerti(BusinessResult businessResult, Connect connectLocal, Guid plotId, Guid actionId, Guid harvestYearId, List<int> supplyKindIds)
        {
            // The CTE collects the distinct (action, support) pairs whose action uses at least one
            // supply of the given kinds. It goes through PV.ActionSupport and PV.ActionSupply
            // rather than the combined link table the count queries use. The kind list comes from
            // the caller here, so one method serves any group of supply kinds.
            StringBuilder s = new StringBuilder(@"
WITH CTE AS (
    SELECT 
        a.Id, 
        asup.SupportId,
		a.StartingDate,
		a.ActionOrder
    FROM 
        PV.Action a
    INNER JOIN 
        PV.ActionSupport asup ON (a.DomainId = asup.DomainId AND a.Id = asup.ActionId)
    INNER JOIN 
        PV.Plot p ON (p.DomainId = asup.DomainId AND p.SupportId = asup.SupportId)
    INNER JOIN 
        PV.ActionSupply asupply ON (asupply.DomainId = a.DomainId AND asupply.ActionId = a.Id)
    INNER JOIN 
        PV.Supply s ON (s.DomainId = asupply.DomainId AND s.Id = asupply.SupplyId)
    WHERE 
        a.DomainId = @DomainId
        AND s.SupplyKindId IN (SELECT Id FROM @SupplyKindIds)
        AND a.ActionStatusId = @ActionStatusId");

            if (!GuidHelper.IsNullOrEmpty(plotId))
            {
                s.Append(@"
                                AND p.Id = @PlotId ");
            }

            if (!GuidHelper.IsNullOrEmpty(actionId))
            {
                s.Append(@"
                                AND a.Id = @ActionId ");
            }

            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                s.Append(@"
                                AND a.HarvestYearId = @HarvestYearId ");
            }

            // The GROUP BY collapses the duplicates that several matching supplies on one action
            // would produce. ROW_NUMBER then numbers all rows across every support by StartingDate
            // and then ActionOrder. For example, B on day 1 with order 1, A on day 1 with order 2,
            // and C on day 5 get NUM_ORDER 1, 2 and 3. An action on two supports yields two rows
            // with consecutive numbers.
            s.Append(@"
                                GROUP BY a.StartingDate, a.ActionOrder, a.Id, asup.SupportId
                                    )
                                    SELECT 
                                        ROW_NUMBER() OVER (ORDER BY CTE.StartingDate, CTE.ActionOrder) AS NUM_ORDER, 
                                        CTE.Id AS ACTION_ID, 
                                        CTE.SupportId AS SUPPORT_ID
                                    FROM 
                                        CTE;");

            SqlCommand sqlCommand = connectLocal.CreateSqlCommand(s.ToString());
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // supplyKindIds is passed straight to the table parameter. If the list is empty, the
            // IN subquery matches nothing and the result has no rows.
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", supplyKindIds));
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Yes)));

            if (!GuidHelper.IsNullOrEmpty(plotId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
            }

            if (!GuidHelper.IsNullOrEmpty(actionId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
            }

            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
            }

            try
            {
                SqlDataReader reader = sqlCommand.ExecuteReader();
                DataTable dt = new DataTable() { Locale = CultureInfo.CurrentCulture };
                dt.Load(reader);
                reader.Close();
                return dt;
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }

        #endregion

        #region LoadEnvironmentalIndicators

        /// <summary>
        /// Load environmental indicators.
        /// </summary>
        /// <param name="filter">filter.</param>
        /// <param name="connect">connect data.</param>
        /// <param name="businessResult">businessResult.</param>
        /// <returns>result.</returns>
        public IDataReader LoadEnvironmentalIndicators(EnvironmentalIndicatorsPrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Filter is required
            ParameterHelper.CheckNullParameter(filter, nameof(filter));

            // A fresh BusinessResult gives the loader somewhere to record errors. A result created
            // here is not returned to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The filter values are copied into a new loader, and its Load result is returned as
            // is. The connect argument is handed over directly instead of going through
            // DalHelper.GetConnectLocal as the static loaders do.
            return new EnvironmentalIndicatorsLoader()
            {
                BusinessResult = businessResult,
                Connect = connect,
                FarmId = filter.FarmId,
                HarvestYearId = filter.HarvestYearId,
                UsedFields = filter.UsedFields
            }.Load();
        }
        #endregion

        #region LoadFarmLabor 

        /// <summary>
        /// Load farm labour.
        /// </summary>
        /// <param name="filter">filter.</param>
        /// <param name="connect">connect data.</param>
        /// <param name="businessResult">businessResult.</param>
        /// <returns>result.</returns>
        public static IDataReader LoadFarmLabor(FarmLaborFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Filter is required
            ParameterHelper.CheckNullParameter(filter, nameof(filter));

            string query = string.Empty;
            SqlDataReader reader;
            // idList stays null unless the filter carries farm ids. Either way, it is what the
            // @FarmIds table parameter receives.
            List<Guid> idList = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (filter.FarmIds != null)
            {
                idList = filter.FarmIds;
            }

            // The command runs on the connection obtained here, and the reader opened below closes
            // that connection when the reader is closed.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // Only FarmLaborKinds.Labour assigns a query text. Any other kind leaves query as
                // the empty string set above.
                if (filter.FarmLaborKinds == FarmLaborKinds.Labour)
                {
                    // Each labor person is joined to its PV.Third record within the same domain.
                    // Rows are ordered by domain, farm and labor id, so the labor for each farm
                    // comes out grouped and in a stable order.
                    query = @" SELECT PV.Farm_FarmLabor.FarmLaborId as MO_IDT,
											PV.Farm_FarmLabor.FarmId as EXPLOIT_IDT,
											PV.Third.FirstName as MO_PRENOM,
                                                        PV.Third.Name as MO_NOM,
                                                        PV.Third.MobilePhone as MO_PORTABLE,
                                                        PV.Third.EmailAddress as MO_MAIL,
                                                        PV.Third.Telephone as MO_TELEPHONE,
                                                        PV.Third.Fax as MO_FAX
											FROM PV.Farm_FarmLabor
                                                       INNER JOIN PV.Third ON Third.Id = PV.Farm_FarmLabor.FarmLaborId AND PV.Farm_FarmLabor.DomainId = PV.Third.DomainId
										WHERE PV.Farm_FarmLabor.FarmId IN  (SELECT Id FROM @FarmIds) 
											AND PV.Farm_FarmLabor.DomainId = @DomainId
                                  ORDER BY  PV.Farm_FarmLabor.DomainId ASC, PV.Farm_FarmLabor.FarmId ASC,  PV.Farm_FarmLabor.FarmLaborId ASC;";
                }

                SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query);
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The SQL filters with IN over @FarmIds, so only farms listed in this table
                // parameter produce rows.
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", idList));

                // The reader is returned unread. CloseConnection ties the connection's lifetime to
                // the reader, so the caller must close or dispose the reader.
                reader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }

            return reader;
        }

        #endregion

        #region LoadCompanyLabor

        /// <summary>
        /// Load company labour.
        /// </summary>
        /// <param name="filter">filter.</param>
        /// <param name="connect">connect data.</param>
        /// <param name="businessResult">businessResult.</param>
        /// <returns>result.</returns>
        public static IDataReader LoadCompanyLabor(CompanyLaborPrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Filter is required
            ParameterHelper.CheckNullParameter(filter, nameof(filter));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // PV.Third is joined twice under two aliases: once for the labor person and once
                // for the company they belong to. The LEFT OUTER JOIN on PV.City keeps labor
                // without a city, with null postal code and commune columns.
                string query = @"   SELECT 
                                        ThirdCompany.Name AS COLLAB_NOMSOCIETE,
                                        ThirdCompany.Code AS COLLAB_CODEOS,
                                        ThirdCompanyLabor.Id AS COLLAB_IDENTIFIANT,
                                        ThirdCompanyLabor.Code AS COLLAB_UNIQUECODE,
                                        ThirdCompanyLabor.Name AS COLLAB_NOM,                                        
                                        ThirdCompanyLabor.FirstName AS COLLAB_PRENOM,
                                        ThirdCompanyLabor.Address   AS COLLAB_ADRESS,
                                        ThirdCompanyLabor.AddressComplement   AS COLLAB_ADRESSCOMPLEMENT,
                                        ThirdCompanyLabor.Telephone AS COLLAB_TELEPHONE,
                                        ThirdCompanyLabor.MobilePhone as COLLAB_PORTABLE,
                                        ThirdCompanyLabor.EmailAddress as COLLAB_MAIL,
                                        PV.City.PostalCode  AS COLLAB_CODE_POSTAL,
                                        PV.City.Name    AS COLLAB_COMMUNE
										
                                    FROM PV.CompanyLabor
                                    INNER JOIN PV.Third AS ThirdCompanyLabor ON (ThirdCompanyLabor.Id = PV.CompanyLabor.CompanyLaborId AND ThirdCompanyLabor.DomainId = PV.CompanyLabor.DomainId)
                                    LEFT OUTER JOIN PV.City ON ThirdCompanyLabor.DomainId = PV.City.DomainId AND ThirdCompanyLabor.CityId = PV.City.Id                                                                                               
                                    INNER JOIN PV.Third AS ThirdCompany ON (ThirdCompany.Id = PV.CompanyLabor.CompanyId AND ThirdCompany.DomainId = PV.CompanyLabor.DomainId)
                                    WHERE PV.CompanyLabor.DomainId = @DomainId";

                // A null or empty id list adds no filter, so every company labor row in the domain
                // is returned.
                if (filter.CompanyLaborIds != null && filter.CompanyLaborIds.Any())
                {
                    query += @" AND PV.CompanyLabor.CompanyLaborId IN (SELECT Id FROM @CompanyLaborIds)";
                }

                // The terminating semicolon is appended only after the optional clause, so that
                // the clause lands inside the statement.
                query += ";";

                SqlCommand command = connectLocal.CreateSqlCommand(query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // This check must match the one above. The @CompanyLaborIds parameter is added
                // exactly when the SQL references it.
                if (filter.CompanyLaborIds != null && filter.CompanyLaborIds.Any())
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyLaborIds", filter.CompanyLaborIds));
                }

                // Returning inside the try keeps the SQL error analysis around ExecuteReader. Rows
                // are read later by the caller, outside this handler.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }
        #endregion

        #region LoadAdvice

        /// <summary>
        /// Load advice
        /// </summary>
        /// <param name="filter">filter.</param>
        /// <param name="connect">connect data.</param>
        /// <param name="businessResult">businessResult.</param>
        /// <returns>result.</returns>
        public static IDataReader LoadAdvice(AdvicePrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Filter is required
            ParameterHelper.CheckNullParameter(filter, nameof(filter));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // Both filters are mandatory in the SQL. Only advice rows whose farm is in
                // @FarmIds and whose harvest year equals @HarvestYearId are returned. An empty
                // farm list therefore yields no rows.
                string query = @"   SELECT 
                                        PV.Advice.ThirdId AS CONSEIL_COLLAB_IDT,
                                        PV.Advice.HarvestYearId AS CONSEIL_CAMPAGNE_IDT
                                    FROM PV.Advice
                                    WHERE PV.Advice.DomainId = @DomainId
                                    AND PV.Advice.FarmId IN (SELECT Id FROM @FarmIds)
                                    AND PV.Advice.HarvestYearId = @HarvestYearId;";

                SqlCommand command = connectLocal.CreateSqlCommand(query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Unlike the company labor loader, the farm id table parameter is always added,
                // because the query always references it.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));

                // As with the other public loaders, the caller owns the returned reader, and
                // closing it closes the connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }
        #endregion
    }
}
