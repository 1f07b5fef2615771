/*
 * Builds the per-action, and often per-support, figures that a plot-action printout needs: it
 * picks one of many fixed SQL queries by the requested info level and returns the resulting rows
 * as a DataTable. The filter's optional ids are copied into local Guids, where Guid.Empty means
 * "no restriction", and each optional SQL clause is appended together with its parameter under the
 * same test. All work runs inside a new transaction scope, on a local connection taken from the
 * caller's Connect and released in a finally block on every exit. A few levels hand the work to
 * other loaders or helpers, and the two DAR levels first ask the phyto diagnosis service for
 * approved phyto uses. SQL errors are recorded in the BusinessResult before they are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Diagnosis.Phyto;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Action = Lanlavik.PV.Common.Action;
using Supply = Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Returns a DataTable whose columns depend on infoLevel. It returns null when infoLevel
        /// matches no case, or when a DAR level finds no approved phyto use. Each case reads only
        /// some of the filter fields. For example, the water query uses PlotId, ActionId and
        /// HarvestYearId and ignores SupportId, while the tool listings use ActionId and SupportId.
        /// The connect argument is handed to DalHelper both to choose the transaction scope option
        /// and to obtain the connection that every query and delegated loader uses.
        /// </summary>
        public static DataTable LoadPlotActionCalculatedProperties(PlotActionCalculatedPropertiesPrintingFilter filter, Connect connect, PlotActionCalculatedPlotInfoLevel infoLevel, BusinessResult businessResult)
        {
            // The filter is checked here, before any of its nullable ids is dereferenced below.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Each id starts as Guid.Empty, which every case below treats as "no filter". A filter
            // id that is set but equal to Guid.Empty therefore behaves exactly like one left null.
            Guid plotId = Guid.Empty, supportId = Guid.Empty, actionId = Guid.Empty, harvestyearId = Guid.Empty;

            // A fresh BusinessResult gives the SQL exception handlers below somewhere to record
            // errors when the caller passes none. That instance stays local to this call, so the
            // caller cannot read what is recorded in it.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Unwraps the four optional filter ids; only a value that is present replaces the
            // Guid.Empty default.
            if (filter.PlotId.HasValue)
            {
                plotId = filter.PlotId.Value;
            }
            if (filter.SupportId.HasValue)
            {
                supportId = filter.SupportId.Value;
            }
            if (filter.ActionId.HasValue)
            {
                actionId = filter.ActionId.Value;
            }
            if (filter.HarvestYearId.HasValue)
            {
                harvestyearId = filter.HarvestYearId.Value;
            }

            // The scope option is derived from connect. Every query of this method, including
            // those run by the delegated loaders and the phyto diagnosis service, executes while
            // this scope is open.
            using (var scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // connectLocal is the connection every command is created on and the one passed to
                // helpers and loaders. It is released only through DisposeConnectLocal in the
                // finally block, which also runs on the early returns inside the switch.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // The SQL text, command and reader are declared once and reassigned by each
                    // case, since every case builds its own query.
                    string sql;
                    SqlCommand command;
                    SqlDataReader reader;

                    // Each case returns a table, delegates to another loader or helper, or, for
                    // the two DAR levels, may break. A break, or an infoLevel with no case, leaves
                    // the try block and ends at the final return null.
                    switch (infoLevel)
                    {
                        // Uses PlotId, ActionId and HarvestYearId from the filter; SupportId and
                        // IsUndersownActionIncluded have no effect on this level.
                        case PlotActionCalculatedPlotInfoLevel.WaterSupply:
                            #region Requète WaterSupply

                            // Counts water supplies per action and support. Each
                            // ActionSupport_Supply row whose supply kind equals @SupplyKindId is
                            // joined to its action, supply, kind, category and to the plots
                            // sharing its support, then grouped by ActionId and SupportId into
                            // WATER_SUPPLY_NUMBER. The mandatory domain and kind conditions come
                            // first, so every optional filter below can begin with AND.
                            sql = @"SELECT
										COUNT(PV.ActionSupport_Supply.SupplyId) as WATER_SUPPLY_NUMBER,
										PV.ActionSupport_Supply.ActionId        as ACTION_ID,
										PV.ActionSupport_Supply.SupportId       as SUPPORT_ID
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot  ON ( PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
									WHERE 
										PV.ActionSupport_Supply.DomainId = @DomainId
										AND
										PV_System.SupplyKind.Id = @SupplyKindId ";

                            // The plot condition is appended only for a real plot id, and the same
                            // test guards the @PlotId parameter further down. Text and parameters
                            // must stay in step, because SQL Server rejects a statement that uses
                            // an @ variable which was never bound.
                            if (plotId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Plot.Id = @PlotId ";
                            }
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            // The harvest year is tested through GuidHelper.IsNullOrEmpty rather
                            // than a direct comparison. The matching parameter below uses the same
                            // helper, so clause and parameter are added together.
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }

                            // The status condition and the GROUP BY are appended last, after all
                            // optional filters, because GROUP BY must close the statement. Only
                            // rows whose action status equals @ActionStatusId are counted.
                            sql += @"   AND
										PV.Action.ActionStatusId = @ActionStatusId
									GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ";

                            // Clearing the collection leaves only the parameters added in this
                            // case bound to the new command.
                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The WATER kind id is obtained from EnumHelperPV as a string and
                            // parsed with the invariant culture, so the result does not depend on
                            // the thread culture. A non-numeric string would make Convert.ToInt32
                            // throw a FormatException before any query runs.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.WATER), CultureInfo.InvariantCulture)));
                            // The status id is the one GetActionStatusesId returns for APPROVED.
                            // Other cases below cast the enum value directly or pass a literal
                            // instead.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(Action.ActionStatuses.APPROVED)));

                            if (plotId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }

                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                // CommandBehavior.Default does not close the connection when the
                                // reader closes; the connection is released by DisposeConnectLocal
                                // in the finally block.
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                // A DataTable's Locale governs its string comparisons, sorting and
                                // filtering, so the returned table follows the current thread
                                // culture.
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // Load builds the columns from the reader's schema, so the column
                                // names are exactly the SQL aliases: WATER_SUPPLY_NUMBER,
                                // ACTION_ID and SUPPORT_ID. An empty result still yields a table
                                // with these columns and no rows.
                                dtResult.Load(reader);
                                // Closing the reader releases it before the table is returned; the
                                // loaded table holds no reference to it.
                                reader.Close();

                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                // The handler records the SQL error in businessResult. The bare
                                // throw then rethrows the same exception with its original stack
                                // trace, so callers get both the recorded result and the
                                // exception.
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion


                        // Uses PlotId, ActionId and HarvestYearId; the support and undersown
                        // options are ignored.
                        case PlotActionCalculatedPlotInfoLevel.SeedSupply:
                            #region Requète SeedSupply
                            // Uses the same join shape as the water query, but filters on the
                            // SEEDS supply category instead of a single kind, and also sums
                            // Quantity into SEED_QUANTITY. Example: two seed rows on one action
                            // and support, with quantities 40 and 60 and one plot sharing that
                            // support, give SEED_SUPPLY_NUMBER 2 and SEED_QUANTITY 100. A row with
                            // a NULL quantity is still counted but is ignored by SUM.
                            sql = @"SELECT
										COUNT(PV.ActionSupport_Supply.SupplyId) as SEED_SUPPLY_NUMBER,
                                        SUM(PV.ActionSupport_Supply.Quantity)   as SEED_QUANTITY,
										PV.ActionSupport_Supply.ActionId        as ACTION_ID,
										PV.ActionSupport_Supply.SupportId       as SUPPORT_ID    
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot  ON ( PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
									WHERE 
										PV.ActionSupport_Supply.DomainId = @DomainId 
										AND
										PV_System.SupplyCategory.Id = @SupplyCategoryId ";
                            // Each optional filter narrows the count by plot, action or harvest
                            // year. With all three ids empty, the query counts every seed row of
                            // approved actions in the domain.
                            if (plotId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Plot.Id = @PlotId ";
                            }
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            // Here the status condition comes after the optional filters, whereas
                            // the fertilizer query puts it in its base text. Since all the
                            // conditions are joined with AND, either order gives the same result.
                            sql += @"   AND 
										PV.Action.ActionStatusId = @ActionStatusId
									GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The SEEDS category id is parsed from its string value with the
                            // invariant culture, like the water kind above.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Supply.SupplyCategories.SEEDS), CultureInfo.InvariantCulture)));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(Action.ActionStatuses.APPROVED)));

                            if (plotId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }

                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives SEED_SUPPLY_NUMBER, SEED_QUANTITY, ACTION_ID
                                // and SUPPORT_ID; one row per action and support pair that had at
                                // least one matching seed row.
                                dtResult.Load(reader);
                                reader.Close();

                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses PlotId, ActionId and HarvestYearId; SupportId is ignored.
                        case PlotActionCalculatedPlotInfoLevel.FertilizerMinerals:
                            #region Requète FertilizerMinerals

                            // Counts supplies of every kind in the FERTILIZER category per action
                            // and support into FERTI_SUPPLY_NUMBER. The approved-status condition
                            // is already in the base WHERE, so the GROUP BY can follow the
                            // optional filters directly.
                            sql = @"SELECT
										COUNT(PV.ActionSupport_Supply.SupplyId) as FERTI_SUPPLY_NUMBER,
										PV.ActionSupport_Supply.ActionId        as ACTION_ID,
										PV.ActionSupport_Supply.SupportId       as SUPPORT_ID
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot  ON ( PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
									WHERE 
										PV.ActionSupport_Supply.DomainId = @DomainId
										AND
										PV_System.SupplyCategory.Id = @SupplyCategoryId
										AND 
										PV.Action.ActionStatusId = @ActionStatusId ";

                            if (plotId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Plot.Id = @PlotId ";
                            }
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            // Only the GROUP BY remains to be added, because the status test was
                            // written into the base text above.
                            sql += @"   
									GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // Binds @SupplyCategoryId to the FERTILIZER category id, parsed from
                            // its string value, so every kind of that category is counted
                            // together.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Supply.SupplyCategories.FERTILIZER), CultureInfo.InvariantCulture)));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(Action.ActionStatuses.APPROVED)));

                            if (plotId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }

                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives FERTI_SUPPLY_NUMBER, ACTION_ID and
                                // SUPPORT_ID.
                                dtResult.Load(reader);
                                reader.Close();

                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // The mineral and organic fertilizer counts are produced by dedicated
                        // helpers. They receive the local connection and the three unwrapped ids;
                        // SupportId and the undersown option are not passed to them.
                        case PlotActionCalculatedPlotInfoLevel.FertilizerMineralCount:
                            return LoadPlotActionMineralFertiCount(businessResult, connectLocal, plotId, actionId, harvestyearId);

                        case PlotActionCalculatedPlotInfoLevel.FertilizerOrganicCount:
                            return LoadPlotActionOrganicFertiCount(businessResult, connectLocal, plotId, actionId, harvestyearId);

                        // Both order-number levels call the same helper and differ only in the
                        // list of supply kind ids they pass.
                        case PlotActionCalculatedPlotInfoLevel.FertilizerMineralOrderNumber:
                            #region Requète FertilizerMinerals

                            {
                                // Lists the four supply kind ids handed to
                                // LoadPlotActionOrderNumberFerti for this level, each parsed from
                                // its string value with the invariant culture. The enclosing
                                // braces give SupplyKindIds its own scope, which lets the next
                                // case declare a variable with the same name inside the same
                                // switch.
                                var SupplyKindIds = new List<int>()
                                {
                                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.FERTILIZER_MINERAL), CultureInfo.InvariantCulture),
                                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.FERTILIZER_INORGANIC_WATER_SOLUBLE), CultureInfo.InvariantCulture),
                                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.FERTILIZER_NITROGEN_INORGANIC), CultureInfo.InvariantCulture),
                                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.FERTILIZER_ORGANIC_NITROGEN_INORGANIC_WATER_SOLUBLE), CultureInfo.InvariantCulture),
                                };
                                return LoadPlotActionOrderNumberFerti(businessResult, connectLocal, plotId, actionId, harvestyearId, SupplyKindIds);
                            }
                        #endregion
                        case PlotActionCalculatedPlotInfoLevel.FertilizerOrganicOrderNumber:
                            #region Requète FertilizerOrganic

                            {
                                // The organic list also holds four kind ids; supporting another
                                // organic kind means adding its id here.
                                var SupplyKindIds = new List<int>()
                                {
                                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.FERTILIZER_ORGANIC_WATER_SOLUBLE), CultureInfo.InvariantCulture),
                                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.FERTILIZER_ORGANIC_WATER_INSOLUBLE), CultureInfo.InvariantCulture),
                                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.FERTILIZER_ORGANIC_NITROGEN), CultureInfo.InvariantCulture),
                                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.FERTILIZER_ORGANIC_COMPOUNDS), CultureInfo.InvariantCulture)
                                };
                                return LoadPlotActionOrderNumberFerti(businessResult, connectLocal, plotId, actionId, harvestyearId, SupplyKindIds);
                            }
                        #endregion

                        // Uses PlotId, ActionId and HarvestYearId. SupportId only decides,
                        // together with IsUndersownActionIncluded, whether undersown plots are
                        // considered; it does not filter on its own.
                        case PlotActionCalculatedPlotInfoLevel.Phyto:
                            #region Requète phyto

                            // Counts phyto supplies per action and support into
                            // PHYTO_SUPPLY_NUMBER. Main_Plot is joined on the domain alone. The
                            // WHERE clause built below ties it to the supply's support, which lets
                            // the undersown variant also match supplies recorded on another
                            // support.
                            sql = @"SELECT DISTINCT
										COUNT(PV.ActionSupport_Supply.SupplyId) as PHYTO_SUPPLY_NUMBER,
										PV.ActionSupport_Supply.ActionId        as ACTION_ID,
										PV.ActionSupport_Supply.SupportId       as SUPPORT_ID
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId)";

                            // The undersown join is emitted only when a support id is set and the
                            // filter asks for undersown actions. It attaches to each main plot the
                            // plots whose MainPlotId points to it and whose kind equals
                            // @PVPlotKindId. Being a LEFT OUTER JOIN, it keeps main plots that
                            // have no undersown plot.
                            if (supportId != Guid.Empty && filter.IsUndersownActionIncluded)
                            {
                                // On regarde aussi les supports des actions sous-semis
                                sql += @"
								LEFT OUTER JOIN PV.Plot AS UnderSown_Plot  ON (UnderSown_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
                            }

                            // The WHERE clause starts with the domain condition, so every later
                            // piece can begin with AND.
                            sql += @"
									WHERE 
										PV.ActionSupport_Supply.DomainId = @DomainId
										 ";

                            // Filters on the main plot, not on the undersown plot, so undersown
                            // supplies are attributed through their main plot.
                            if (plotId != Guid.Empty)
                            {
                                sql += @"
										AND Main_Plot.Id = @PlotId ";
                            }

                            // The support condition is opened here and closed by one of the two
                            // branches below; both branches must add the closing parenthesis.
                            // Example with undersown included: main plot P on support S1 has
                            // undersown plot U on support S2. A phyto supply recorded on S2
                            // matches P through the OR branch and is counted under SUPPORT_ID S2.
                            sql += " AND (Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId  ";
                            // This test uses the same condition as the join above. The OR branch
                            // names UnderSown_Plot, which is declared only by that join.
                            if (supportId != Guid.Empty && filter.IsUndersownActionIncluded)
                            {
                                sql += @"    OR PV.ActionSupport_Supply.SupportId = UnderSown_Plot.SupportId )";
                            }
                            else
                            {
                                sql += @"  ) ";
                            }

                            // The category, status and optional action and harvest-year conditions
                            // follow the support condition.
                            sql += @"       AND
										PV_System.SupplyCategory.Id = @SupplyCategoryId
										AND 
										PV.Action.ActionStatusId = @ActionStatusId ";
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            sql += @"   
									GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The category is bound to the literal 1 through Convert.ToInt32, and
                            // the status to a direct cast of APPROVED rather than the
                            // GetActionStatusesId call used in the earlier cases.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", Convert.ToInt32(1)));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)Action.ActionStatuses.APPROVED));

                            if (filter.IsUndersownActionIncluded)
                            {
                                // The undersown plot kind id comes from Common.Supply.Kinds.UndersownPlot
                                // and is converted to int.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", Convert.ToInt32(Common.Supply.Kinds.UndersownPlot)));
                            }

                            // Parameter guards here use GuidHelper.IsNullOrEmpty while the SQL
                            // tests above compare with Guid.Empty. For each id the two tests must
                            // agree, so that @PlotId and @ActionId are bound exactly when the text
                            // uses them.
                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives PHYTO_SUPPLY_NUMBER, ACTION_ID and
                                // SUPPORT_ID.
                                dtResult.Load(reader);
                                reader.Close();

                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses PlotId, ActionId and HarvestYearId; SupportId together with
                        // IsUndersownActionIncluded enables the undersown match.
                        case PlotActionCalculatedPlotInfoLevel.IntrantOther:
                            #region Requète Other

                            // Same structure as the phyto query, but for the OTHERS_INPUT category
                            // and returned as OTHER_SUPPLY_NUMBER. Here every id test goes through
                            // GuidHelper.IsNullOrEmpty.
                            sql = @"SELECT DISTINCT
										COUNT(PV.ActionSupport_Supply.SupplyId) as OTHER_SUPPLY_NUMBER,
										PV.ActionSupport_Supply.ActionId        as ACTION_ID,
										PV.ActionSupport_Supply.SupportId       as SUPPORT_ID
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId)";

                            // The undersown join is emitted under the same test that later selects
                            // the OR branch, so UnderSown_Plot is always declared when the WHERE
                            // references it.
                            if (!GuidHelper.IsNullOrEmpty(supportId) && filter.IsUndersownActionIncluded)
                            {
                                // On regarde aussi les supports des actions sous-semis
                                sql += @"
								
								LEFT OUTER JOIN PV.Plot AS UnderSown_Plot  ON (UnderSown_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
                            }

                            sql += @"
									WHERE 
										PV.ActionSupport_Supply.DomainId = @DomainId
										 ";

                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                sql += @"
										AND Main_Plot.Id = @PlotId ";
                            }

                            // Opened here and closed by whichever of the two following branches
                            // runs.
                            sql += " AND (Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId  ";
                            if (!GuidHelper.IsNullOrEmpty(supportId) && filter.IsUndersownActionIncluded)
                            {
                                sql += @"    OR PV.ActionSupport_Supply.SupportId = UnderSown_Plot.SupportId )";
                            }
                            else
                            {
                                sql += @"  ) ";
                            }

                            sql += @"       AND
										PV_System.SupplyCategory.Id = @SupplyCategoryId
										AND 
										PV.Action.ActionStatusId = @ActionStatusId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            sql += @"   
									GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The category is bound from a direct cast of the OTHERS_INPUT enum
                            // value, not from its string value.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", (int)Common.Supply.SupplyCategories.OTHERS_INPUT));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)Action.ActionStatuses.APPROVED));

                            if (filter.IsUndersownActionIncluded)
                            {
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", Convert.ToInt32(Common.Supply.Kinds.UndersownPlot)));
                            }

                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                dtResult.Load(reader);
                                // The table receives OTHER_SUPPLY_NUMBER, ACTION_ID and
                                // SUPPORT_ID.
                                reader.Close();

                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses the same filter ids as IntrantOther.
                        case PlotActionCalculatedPlotInfoLevel.IntrantOtherExceptFodderStraw:
                            #region Requète IntrantOtherExceptFodderStraw

                            // Counts OTHERS_INPUT supplies per action and support as the previous
                            // case does, but also drops rows whose supply kind equals
                            // @SupplyKindId. The result column keeps the name OTHER_SUPPLY_NUMBER,
                            // so callers read both levels the same way.
                            sql = @"SELECT DISTINCT
										COUNT(PV.ActionSupport_Supply.SupplyId) as OTHER_SUPPLY_NUMBER,
										PV.ActionSupport_Supply.ActionId        as ACTION_ID,
										PV.ActionSupport_Supply.SupportId       as SUPPORT_ID
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId)";

                            if (!GuidHelper.IsNullOrEmpty(supportId) && filter.IsUndersownActionIncluded)
                            {
                                // On regarde aussi les supports des actions sous-semis
                                sql += @"
								LEFT OUTER JOIN PV.Plot AS UnderSown_Plot  ON (UnderSown_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
                            }

                            // The kind exclusion sits in the base WHERE, so it applies whatever
                            // optional filters are added after it.
                            sql += @"
									WHERE 
										PV.ActionSupport_Supply.DomainId = @DomainId
                                        AND
                                        PV_System.SupplyKind.Id <> @SupplyKindId
										 ";

                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                sql += @"
										AND Main_Plot.Id = @PlotId ";
                            }

                            // The parenthesised support condition is built as in the phyto and
                            // IntrantOther cases; the undersown OR branch depends on the join
                            // emitted above.
                            sql += " AND (Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId  ";
                            if (!GuidHelper.IsNullOrEmpty(supportId) && filter.IsUndersownActionIncluded)
                            {
                                sql += @"    OR PV.ActionSupport_Supply.SupportId = UnderSown_Plot.SupportId )";
                            }
                            else
                            {
                                sql += @"  ) ";
                            }

                            sql += @"       AND
										PV_System.SupplyCategory.Id = @SupplyCategoryId
										AND 
										PV.Action.ActionStatusId = @ActionStatusId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            sql += @"   
									GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", (int)Common.Supply.SupplyCategories.OTHERS_INPUT));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)Action.ActionStatuses.APPROVED));
                            // The excluded kind is the WATER kind id, parsed from its string value
                            // with the invariant culture. The query therefore returns every other
                            // kind of the OTHERS_INPUT category.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.WATER), CultureInfo.InvariantCulture)));

                            if (filter.IsUndersownActionIncluded)
                            {
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", Convert.ToInt32(Common.Supply.Kinds.UndersownPlot)));
                            }

                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                dtResult.Load(reader);
                                reader.Close();

                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses PlotId, ActionId and HarvestYearId; SupportId is ignored.
                        case PlotActionCalculatedPlotInfoLevel.HarvestYield:
                            #region Requète HarvestYield

                            // Counts harvest links, not supplies, per action and support; the
                            // count column keeps the alias PHYTO_SUPPLY_NUMBER. The query starts
                            // from PV.Action and reaches harvests through ActionSupport_Harvest.
                            // Its WHERE begins with the status condition, so each optional filter
                            // starts with AND.
                            sql = @"   
									SELECT 
										COUNT(PV.ActionSupport_Harvest.HarvestId) as PHYTO_SUPPLY_NUMBER,
										PV.ActionSupport_Harvest.ActionId         as ACTION_ID,
										PV.ActionSupport_Harvest.SupportId        as SUPPORT_ID
									FROM         
										PV.Action 
										INNER JOIN PV.ActionSupport_Harvest  ON PV.ActionSupport_Harvest.ActionId = PV.Action.Id
										INNER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.Action.DomainId AND PV.Harvest.Id = PV.ActionSupport_Harvest.HarvestId)                                
										INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Harvest.SupportId)
									WHERE 
										PV.Action.ActionStatusId = @ActionStatusId ";
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            // With a plot id, the plot's id and its domain are tested together in
                            // one parenthesised condition.
                            if (plotId != Guid.Empty)
                            {
                                sql += @"   
									AND
									(PV.Plot.DomainId = @DomainId AND PV.Plot.Id = @PlotId) ";
                            }
                            // Grouping by the harvest link's ActionId and SupportId gives one
                            // count per action and support pair.
                            sql += @"        GROUP BY PV.ActionSupport_Harvest.ActionId, PV.ActionSupport_Harvest.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(Action.ActionStatuses.APPROVED)));

                            if (plotId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }

                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives PHYTO_SUPPLY_NUMBER, ACTION_ID and
                                // SUPPORT_ID, here holding the number of harvests.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion
                        // Uses PlotId, ActionId and HarvestYearId.
                        case PlotActionCalculatedPlotInfoLevel.SupplyCount:
                            #region Requète PlotActionSupplyCount

                            // Counts every linked supply per action and support, whatever its
                            // category or kind, since this query joins no kind or category table.
                            // The WHERE starts with the status condition, so @ActionStatusId is
                            // the only mandatory parameter and @DomainId is not bound.
                            sql = @"SELECT
										COUNT(PV.ActionSupport_Supply.SupplyId) as SUPPLY_NUMBER,
										PV.ActionSupport_Supply.ActionId        as ACTION_ID,
										PV.ActionSupport_Supply.SupportId       as SUPPORT_ID
									FROM
										PV.ActionSupport_Supply 
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
										INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
										
									WHERE 
										PV.Action.ActionStatusId = @ActionStatusId ";
                            if (plotId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Plot.Id = @PlotId ";
                            }
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            sql += @"   
									GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            // Only the status parameter is always added; the three optional ids
                            // follow under the same tests as their clauses.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(Action.ActionStatuses.APPROVED)));

                            if (plotId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives SUPPLY_NUMBER, ACTION_ID and SUPPORT_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses PlotId, ActionId and HarvestYearId.
                        case PlotActionCalculatedPlotInfoLevel.EquipmentCount:
                            #region Requète PlotActionEquipmentCount

                            // Counts equipment links per action and support into EQUIPMENT_NUMBER.
                            // The text has no WHERE clause, so each optional condition appended
                            // below becomes part of the ON condition of the PV.Plot join.
                            sql = @"SELECT
								        COUNT(PV.ActionSupport_Equipment.EquipmentId)      as EQUIPMENT_NUMBER,
								        PV.ActionSupport_Equipment.ActionId                as ACTION_ID,
								        PV.ActionSupport_Equipment.SupportId               as SUPPORT_ID
							        FROM
								        PV.ActionSupport_Equipment 
								        INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Action.Id = PV.ActionSupport_Equipment.ActionId)
								        INNER JOIN PV.Equipment  ON (PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId)
								        INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Equipment.SupportId) ";
                            if (plotId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Plot.Id = @PlotId ";
                            }
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            // The GROUP BY follows directly after the last join condition.
                            sql += @"   
							GROUP BY PV.ActionSupport_Equipment.ActionId, PV.ActionSupport_Equipment.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            // Only the optional ids that the text references are bound; this query
                            // uses no domain or status parameter.
                            if (plotId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives EQUIPMENT_NUMBER, ACTION_ID and SUPPORT_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses PlotId, ActionId and HarvestYearId.
                        case PlotActionCalculatedPlotInfoLevel.ThirdCount:
                            #region Requète PlotActionThirdCount

                            // Counts third-party links per action and support into THIRD_NUMBER.
                            // It has the same shape as the equipment count: there is no WHERE, so
                            // the optional conditions extend the ON condition of the PV.Plot join.
                            sql = @"SELECT
								        COUNT(PV.ActionSupport_Third.ThirdId)          as THIRD_NUMBER,
								        PV.ActionSupport_Third.ActionId                as ACTION_ID,
								        PV.ActionSupport_Third.SupportId               as SUPPORT_ID
							        FROM
								        PV.ActionSupport_Third
								        INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Third.DomainId AND PV.Action.Id = PV.ActionSupport_Third.ActionId)
								        INNER JOIN PV.Third  ON (PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId)
								        INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport_Third.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Third.SupportId) ";
                            if (plotId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Plot.Id = @PlotId ";
                            }
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            sql += @"   
							GROUP BY PV.ActionSupport_Third.ActionId, PV.ActionSupport_Third.SupportId ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            // As in the equipment count, only the optional ids are bound.
                            if (plotId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives THIRD_NUMBER, ACTION_ID and SUPPORT_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion
                        // Uses SupportId, ActionId, HarvestYearId and IsUndersownActionIncluded;
                        // PlotId is ignored.
                        case PlotActionCalculatedPlotInfoLevel.NutritiveValueContent:
                            #region Requète NutritiveValueContent

                            // Sums the fertilizer dataset contents of all supplies of each action,
                            // grouped by action only, so no support column is returned.
                            // FertilizerDataSet is LEFT joined on the supply and on either the
                            // action's harvest year or a NULL year. A supply with no dataset row
                            // adds NULLs, which SUM ignores; if every row is NULL the sum is NULL,
                            // not zero. Example: supplies with N 30 and 20, plus one without a
                            // dataset row, give N_CONTENT 50.
                            sql = @"SELECT
								SUM(PV.FertilizerDataSet.N)               as N_CONTENT,
								SUM(PV.FertilizerDataSet.P2O5)            as P_CONTENT,
								SUM(PV.FertilizerDataSet.K2O)             as K_CONTENT,
								SUM(PV.FertilizerDataSet.MgO)             as MG_CONTENT,
								SUM(PV.FertilizerDataSet.So3)             as S_CONTENT,
								SUM(PV.FertilizerDataSet.CaO)             as CA_CONTENT,
								PV.Action.Id         as ACTION_ID
							FROM
								PV.ActionSupport_Supply 
								INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)
								INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
								LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND 
								(PV.FertilizerDataSet.HarvestYearId = PV.Action.HarvestYearId OR
								 PV.FertilizerDataSet.HarvestYearId IS NULL)) ";

                            // With a support id and undersown actions requested, Main_Plot is the
                            // plot on @SupportId and UnderSown_Plot holds its undersown plots.
                            // This lets the OR branch below accept supplies recorded on an
                            // undersown support.
                            if (!GuidHelper.IsNullOrEmpty(supportId) && filter.IsUndersownActionIncluded)
                            {
                                // On regarde aussi les supports des actions sous-semis
                                sql += @"
								LEFT OUTER JOIN PV.Plot AS Main_Plot  ON (Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND Main_Plot.SupportId =  @SupportId)
								LEFT OUTER JOIN PV.Plot AS UnderSown_Plot ON (UnderSown_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
                            }

                            sql += @" WHERE 
								PV.ActionSupport_Supply.DomainId = @DomainId ";
                            // Without a support id no support condition is written, so the sums
                            // cover every support of each action.
                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                sql += @" AND 
										(PV.ActionSupport_Supply.SupportId = @SupportId  ";

                                // The parenthesis opened above is closed by whichever branch runs.
                                // The OR branch is chosen under the same flag that emitted the
                                // undersown joins, combined with the support test already passed.
                                if (filter.IsUndersownActionIncluded)
                                {
                                    // On regarde aussi les supports des actions sous-semis
                                    sql += @"    OR PV.ActionSupport_Supply.SupportId = UnderSown_Plot.SupportId )";
                                }
                                else
                                {
                                    sql += " ) ";
                                }
                            }
                            // The status and optional action and year filters follow; the GROUP BY
                            // on PV.Action.Id closes the statement.
                            sql += @"       AND
								PV.Action.ActionStatusId = @ActionStatusId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            sql += @"   
							GROUP BY PV.Action.Id ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // @SupportId and @PVPlotKindId are bound under the same tests that put
                            // them into the text.
                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                                if (filter.IsUndersownActionIncluded)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", Convert.ToInt32(Common.Supply.Kinds.UndersownPlot)));
                                }
                            }
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)Action.ActionStatuses.APPROVED));

                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives N_CONTENT, P_CONTENT, K_CONTENT, MG_CONTENT,
                                // S_CONTENT, CA_CONTENT and ACTION_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses the same filter ids as NutritiveValueContent.
                        case PlotActionCalculatedPlotInfoLevel.NutritiveValueContentWithoutN:
                            #region Requète NutritiveValueContent

                            // Same query reduced to the N, P2O5 and K2O sums; the result still
                            // includes N_CONTENT alongside P_CONTENT and K_CONTENT.
                            sql = @"SELECT
								SUM(PV.FertilizerDataSet.N)               as N_CONTENT,
								SUM(PV.FertilizerDataSet.P2O5)            as P_CONTENT,
								SUM(PV.FertilizerDataSet.K2O)             as K_CONTENT,
								PV.Action.Id         as ACTION_ID
							FROM
								PV.ActionSupport_Supply 
								INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)
								INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
								LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND 
								(PV.FertilizerDataSet.HarvestYearId = PV.Action.HarvestYearId OR
								 PV.FertilizerDataSet.HarvestYearId IS NULL)) ";

                            if (!GuidHelper.IsNullOrEmpty(supportId) && filter.IsUndersownActionIncluded)
                            {
                                // On regarde aussi les supports des actions sous-semis
                                sql += @"
								LEFT OUTER JOIN PV.Plot AS Main_Plot  ON (Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND Main_Plot.SupportId =  @SupportId)
								LEFT OUTER JOIN PV.Plot AS UnderSown_Plot ON (UnderSown_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
                            }

                            sql += @" WHERE 
								PV.ActionSupport_Supply.DomainId = @DomainId ";
                            // Support and undersown handling are identical to the previous case,
                            // including the OR branch on UnderSown_Plot.
                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                sql += " AND (PV.ActionSupport_Supply.SupportId = @SupportId  ";
                                if (filter.IsUndersownActionIncluded)
                                {
                                    // On regarde aussi les supports des actions sous-semis
                                    sql += @"    OR PV.ActionSupport_Supply.SupportId = UnderSown_Plot.SupportId )";
                                }
                                else
                                {
                                    sql += " ) ";
                                }
                            }
                            sql += @"       AND
								PV.Action.ActionStatusId = @ActionStatusId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            sql += @"   
							GROUP BY PV.Action.Id ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                                if (filter.IsUndersownActionIncluded)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", Convert.ToInt32(Common.Supply.Kinds.UndersownPlot)));
                                }
                            }
                            // The status is bound to the literal 2 here, whereas the previous case
                            // casts APPROVED.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 2));

                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses SupportId, ActionId and HarvestYearId.
                        case PlotActionCalculatedPlotInfoLevel.DrenchedSurface:
                            #region Requète DrenchedSurface

                            // Returns, for each action with at least one support row that passes
                            // the optional filters, the total worked surface over all of that
                            // action's supports, together with its DrenchVolume. The inner SELECT
                            // only picks action ids; the outer query then sums every ActionSupport
                            // row of those actions. Example: an action on supports S1 (2.5) and S2
                            // (1.5), filtered on S1, yields ACTION_WORKED_SURFACE 4.0.
                            sql = @" SELECT 
									SUM(PV.ActionSupport.WorkedSurface) AS ACTION_WORKED_SURFACE,
									PV.Action.DrenchVolume              AS DRENCH_VOLUME,
									PV.ActionSupport.ActionId           AS ACTION_ID
							FROM
									PV.ActionSupport 
									INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId
							WHERE
									PV.ActionSupport.DomainId = @DomainId AND PV.ActionSupport.ActionId IN (SELECT ActionId FROM PV.ActionSupport WHERE PV.ActionSupport.DomainId = @DomainId ";
                            // The optional conditions go inside the subquery, which stays open
                            // until the parenthesis appended before the GROUP BY. PV.Action is not
                            // in the subquery's FROM, so PV.Action.Id and HarvestYearId there
                            // resolve to the outer query's action row.
                            if (supportId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.ActionSupport.SupportId = @SupportId ";
                            }
                            if (actionId != Guid.Empty)
                            {
                                sql += @"
										AND 
										PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
										AND 
										PV.Action.HarvestYearId = @HarvestYearId ";
                            }

                            // Closes the subquery. DrenchVolume is selected without an aggregate,
                            // so it must appear in the GROUP BY next to ActionId.
                            sql += @"   )
							GROUP BY ActionId, DrenchVolume";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives ACTION_WORKED_SURFACE, DRENCH_VOLUME and
                                // ACTION_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses ActionId and SupportId. It works in two steps: the phyto diagnosis
                        // service first yields the approved phyto use ids for the action, then a
                        // query returns the highest DAR among those uses for each support.
                        case PlotActionCalculatedPlotInfoLevel.DarMax:
                            #region Requète DarMax

                            // On reformate les ids des actions des actions restantes du PlotAction, afin de pouvoir les utilisé en paramètre, sous forme de Table.
                            List<Guid> actionIds = new List<Guid>() { actionId };
                            // Receives the approved phyto use ids from the diagnosis service;
                            // below it is looked up with actionId as the key.
                            Dictionary<Guid, List<Guid>> dicoSupportIdPhytoUseIds = new Dictionary<Guid, List<Guid>>();
                            // Second output list required by GetApprovedPhytoUseIdsBySupportIds.
                            List<Guid> unknownApprovedPhytoIdList = new List<Guid>();

                            // Orsque l'on recherche des phytos approuvés, la fonction "GetApprovedPhytoUseIdsBySupportIds" 
                            // utilise l'astérisque comme "ALLSUPPORTS" => On doit donc préciser que l'on cherche des infos
                            // pour uniquement 1 seul support.
                            List<Guid> supportIds = new List<Guid>() { supportId };
                            // Lancement du calcul des phytos approuvés
                            PhytoDiagnosisManagerService phytoDiagnosisManagerService =
                                new PhytoDiagnosisManagerService();
                            // Runs on connectLocal, so it shares this method's connection and
                            // transaction scope. The dictionary passed here is the one inspected
                            // right after the call.
                            phytoDiagnosisManagerService.GetApprovedPhytoUseIdsBySupportIds(actionId, supportIds,
                                dicoSupportIdPhytoUseIds, unknownApprovedPhytoIdList,
                                connectLocal);

                            // If there is no entry for actionId, or the list is empty, the case
                            // breaks and the method returns null rather than an empty table, so
                            // callers must handle both outcomes.
                            if (dicoSupportIdPhytoUseIds != null &&
                                dicoSupportIdPhytoUseIds.ContainsKey(actionId))
                            {
                                List<Guid> supportApprovedUsePhytoIds;
                                // TryGetValue, after ContainsKey has succeeded, reads the list
                                // stored for actionId.
                                dicoSupportIdPhytoUseIds.TryGetValue(actionId, out supportApprovedUsePhytoIds);

                                // An empty list skips the query entirely.
                                if (supportApprovedUsePhytoIds.Count > 0)
                                {
                                    // Récupération des phytos avec un DAR correspondant au support de l'action. 
                                    sql = @"SELECT     
											MAX(PV.PhytoUse.DAR)        AS MAX_DAR, 
											PV.ActionSupport.SupportId  AS SUPPORT_ID,
											PV.ActionSupport.ActionId   AS ACTION_ID
										FROM            PV.PhytoUse
											LEFT OUTER JOIN  PV_System.PhytoUseSupport ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id  
											INNER JOIN  PV.ActionSupport 
											INNER JOIN  PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId 
																			ON PV.PhytoUse.CropCropId = PV.Plot.CropId OR PV_System.PhytoUseSupport.Code = 'ALLCROPS' 

										WHERE
											PV.PhytoUse.DomainId = @DomainId
											AND
											PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds)
											AND 
											PV.ActionSupport.ActionId IN (Select Id FROM @ActionIds)
										GROUP BY
											PV.PhytoUse.PhytoUseSupportId, PV.ActionSupport.SupportId, PV.ActionSupport.ActionId ;";

                                    command = connectLocal.CreateSqlCommand(sql);
                                    command.Parameters.Clear();

                                    // On ajoute les filtres nécessaires à la requête
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // Table-valued parameters carry the id lists, which is why the
                                    // IN subqueries select Id from them as tables.
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds",
                                        supportApprovedUsePhytoIds));
                                    // @ActionIds holds only actionId, so the rows are limited to
                                    // that action's supports.
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));

                                    // On execute la requète SQL
                                    try
                                    {
                                        reader = command.ExecuteReader(CommandBehavior.Default);

                                        // On construit un datatable à partir du résultat
                                        DataTable dtResult = new DataTable();
                                        dtResult.Locale = CultureInfo.CurrentCulture;
                                        // The table receives MAX_DAR, SUPPORT_ID and ACTION_ID.
                                        dtResult.Load(reader);
                                        reader.Close();
                                        return dtResult;
                                    }
                                    catch (SqlException e)
                                    {
                                        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                        sqlDataExceptionHandler.Analyze(e, businessResult);

                                        throw;
                                    }
                                }

                            }
                            // Reached when no approved use was found. Leaving the switch ends at
                            // the final return null, after the finally block has released the
                            // connection.
                            break;
                        #endregion

                        // Uses ActionId and SupportId, with the same two-step lookup as DarMax.
                        case PlotActionCalculatedPlotInfoLevel.DarMaxIfStartingDate:
                            #region Requète DarMax

                            // On reformate les ids des actions des actions restantes du PlotAction, afin de pouvoir les utilisé en paramètre, sous forme de Table.
                            List<Guid> actionIdsTest = new List<Guid>() { actionId };
                            // Filled by the diagnosis service and then read with actionId as the
                            // key, exactly as in DarMax.
                            Dictionary<Guid, List<Guid>> dicoSupportIdApprovePhytoIdPlotActionTest = new Dictionary<Guid, List<Guid>>();
                            List<Guid> unknownApprovedPhytoIdListTest = new List<Guid>();

                            // Orsque l'on recherche des phytos approuvés, la fonction "GetApprovedPhytoUseIdsBySupportIds" 
                            // utilise l'astérisque comme "ALLSUPPORTS" => On doit donc préciser que l'on cherche des infos
                            // pour uniquement 1 seul support.
                            List<Guid> supportIdsTest = new List<Guid>() { supportId };
                            // Lancement du calcul des phytos approuvés
                            PhytoDiagnosisManagerService phytoDiagnosisManagerServiceTest =
                                new PhytoDiagnosisManagerService();
                            // Called with a one-element support list, so the approved uses concern
                            // only this support.
                            phytoDiagnosisManagerServiceTest.GetApprovedPhytoUseIdsBySupportIds(actionId, supportIdsTest,
                                dicoSupportIdApprovePhytoIdPlotActionTest, unknownApprovedPhytoIdListTest,
                                connectLocal);

                            if (dicoSupportIdApprovePhytoIdPlotActionTest != null &&
                                dicoSupportIdApprovePhytoIdPlotActionTest.ContainsKey(actionId))
                            {
                                List<Guid> supportApprovedUsePhytoIdsTest;
                                dicoSupportIdApprovePhytoIdPlotActionTest.TryGetValue(actionId, out supportApprovedUsePhytoIdsTest);

                                // With no approved use the query is skipped and the case breaks,
                                // giving null.
                                if (supportApprovedUsePhytoIdsTest.Count > 0)
                                {
                                    // Récupération des phytos avec un DAR correspondant au support de l'action. 
                                    sql = @"SELECT     
											MAX(PV.PhytoUse.DAR)        AS MAX_DAR, 
											PV.ActionSupport.SupportId  AS SUPPORT_ID,
											PV.ActionSupport.ActionId   AS ACTION_ID,
                                            PV.Action.StartingDate
										FROM
                                            PV.PhytoUse
											LEFT OUTER JOIN  PV_System.PhytoUseSupport ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id  
											INNER JOIN  PV.ActionSupport 
											INNER JOIN  PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId 
																			ON PV.PhytoUse.CropCropId = PV.Plot.CropId OR PV_System.PhytoUseSupport.Code = 'ALLCROPS' 
                                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)

										WHERE
											PV.PhytoUse.DomainId = @DomainId
											AND
											PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds)
											AND 
											PV.ActionSupport.ActionId IN (Select Id FROM @ActionIds)
										GROUP BY
											PV.PhytoUse.PhytoUseSupportId, PV.ActionSupport.SupportId, PV.ActionSupport.ActionId, PV.Action.StartingDate ;";

                                    command = connectLocal.CreateSqlCommand(sql);
                                    command.Parameters.Clear();

                                    // On ajoute les filtres nécessaires à la requête
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // Same table-valued parameters as DarMax: the approved use ids
                                    // and the single action id.
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", supportApprovedUsePhytoIdsTest));
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIdsTest));

                                    // On execute la requète SQL
                                    try
                                    {
                                        reader = command.ExecuteReader(CommandBehavior.Default);

                                        // On construit un datatable à partir du résultat
                                        DataTable dtResult = new DataTable();
                                        dtResult.Locale = CultureInfo.CurrentCulture;
                                        // The table receives MAX_DAR, SUPPORT_ID, ACTION_ID and
                                        // StartingDate, the latter under its column name since it
                                        // has no alias.
                                        dtResult.Load(reader);
                                        reader.Close();
                                        return dtResult;
                                    }
                                    catch (SqlException e)
                                    {
                                        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                        sqlDataExceptionHandler.Analyze(e, businessResult);

                                        throw;
                                    }
                                }

                            }
                            // As in DarMax, an empty approved list falls through to return null.
                            break;
                        #endregion
                        
                        // Uses ActionId and SupportId.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionToolManInfos:
                            #region Requète ToolManInfos

                            // Lists the thirds linked to the action, optionally narrowed to one
                            // support, with the lowest SupportOrder of each name pair as Minimum,
                            // sorted on it. Grouping by Name and FirstName merges distinct thirds
                            // that share both names. Example: a third linked at orders 3 and 1
                            // appears once with Minimum 1, ahead of one linked only at order 2.
                            sql = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
									MIN(PV.ActionSupport_Third.SupportOrder) AS Minimum,
                                    PV.ActionSupport_Third.ActionId          AS ACTION_ID
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
								WHERE
									PV.Third.DomainId = @DomainId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += " AND PV.ActionSupport_Third.ActionId = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                sql += " AND PV.ActionSupport_Third.SupportId = @SupportId ";
                            }
                            // ORDER BY may name the Minimum alias, which SQL Server accepts in
                            // ORDER BY though not in WHERE or GROUP BY.
                            sql += @"		
									GROUP BY PV.Third.Name,PV.Third.FirstName, PV.ActionSupport_Third.ActionId
									ORDER BY Minimum;               
								";


                            command = connectLocal.CreateSqlCommand(sql);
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

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, FirstName, Minimum and ACTION_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion
						// Uses ActionId and SupportId.
						case PlotActionCalculatedPlotInfoLevel.PlotActionToolManInfosExtended:
                            #region Requête ToolManInfos

                            // Same listing with Duration added. Because Duration is in the GROUP
                            // BY, a third linked with two different durations appears on two rows,
                            // each with its own Minimum.
                            sql = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
									MIN(PV.ActionSupport_Third.SupportOrder) AS Minimum,
                                    PV.ActionSupport_Third.ActionId          AS ACTION_ID,
                                    PV.ActionSupport_Third.Duration          AS Duration
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
								WHERE
									PV.Third.DomainId = @DomainId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += " AND PV.ActionSupport_Third.ActionId = @ActionId ";
                            }
							if (!GuidHelper.IsNullOrEmpty(supportId))
							{
								sql += " AND PV.ActionSupport_Third.SupportId = @SupportId ";
							}
							// The GROUP BY and ORDER BY are joined by a CRLF, so ORDER BY lands on
							// its own line of the statement.
							sql += " GROUP BY PV.Third.Name,PV.Third.FirstName, PV.ActionSupport_Third.Duration , PV.ActionSupport_Third.ActionId\r\n" +
								   "									  ORDER BY Minimum; ";

							command = connectLocal.CreateSqlCommand(sql);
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

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, FirstName, Minimum, ACTION_ID and
                                // Duration.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

						// Uses ActionId and SupportId.
						case PlotActionCalculatedPlotInfoLevel.PlotActionWorkContractorNationalIds:
                            #region Requête WorkContractorNationalIds

                            // Hands the work to NationalIdWorkContractorsLoader with the local
                            // connection, the action and the support, and returns its table
                            // unchanged.
                            return new Lanlavik.PV.Engine.DataAccess.Loaders.Actions.NationalIdWorkContractorsLoader(businessResult, connectLocal, actionId, supportId).Execute();

                            #endregion

						// Uses ActionId and SupportId.
						case PlotActionCalculatedPlotInfoLevel.PlotActionToolEquipmentInfos:
                            #region Requète ToolEquipmentInfos

                            // Lists the names of equipment linked to the action, and optionally
                            // the support, with their lowest SupportOrder, sorted on it. Two items
                            // with the same name are merged into one row.
                            sql = @"
								SELECT 
									PV.Equipment.Name,
									MIN(PV.ActionSupport_Equipment.SupportOrder) AS Minimum,
                                    PV.ActionSupport_Equipment.ActionId          AS ACTION_ID
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += " AND PV.ActionSupport_Equipment.ActionId = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                sql += " AND PV.ActionSupport_Equipment.SupportId = @SupportId ";
                            }
                            sql += @"		
									GROUP BY PV.Equipment.Name, PV.ActionSupport_Equipment.ActionId
									ORDER BY Minimum;  ";


                            command = connectLocal.CreateSqlCommand(sql);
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

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, Minimum and ACTION_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion
                        // Uses ActionId and SupportId.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionWorkerInfos:
                            #region Requète WorkerInfos

                            // Lists only thirds that also have a FarmLabor row, matched by
                            // FarmLaborId to the third's id; the INNER JOIN leaves out thirds
                            // without one. Rows are ordered by the lowest FarmLaborOrder of each
                            // name pair, not by support order.
                            sql = @"
								    SELECT 
									    PV.Third.Name,
									    PV.Third.FirstName,
									    MIN(PV.FarmLabor.FarmLaborOrder) AS FarmLaborOrder,
                                        PV.ActionSupport_Third.ActionId  AS ACTION_ID
								    FROM
									    PV.Third
                                        INNER JOIN PV.FarmLabor ON PV.FarmLabor.DomainId = PV.Third.DomainId AND PV.FarmLabor.FarmLaborId = PV.Third.Id
									    INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
								    WHERE
									    PV.Third.DomainId = @DomainId ";
                            // Here the ids are compared with Guid.Empty directly. The matching
                            // parameter guards below use the same comparison, so text and
                            // parameters stay aligned.
                            if (actionId != Guid.Empty)
                            {
                                sql += " AND PV.ActionSupport_Third.ActionId = @ActionId ";
                            }
                            if (supportId != Guid.Empty)
                            {
                                sql += " AND PV.ActionSupport_Third.SupportId = @SupportId ";
                            }
                            sql += @"		
									GROUP BY PV.Third.Name,PV.Third.FirstName, PV.ActionSupport_Third.ActionId
									ORDER BY FarmLaborOrder;               
								";


                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (supportId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, FirstName, FarmLaborOrder and
                                // ACTION_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion
                        // Uses ActionId and SupportId.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionEquipmentOrderInfos:
                            #region Requète EquipmentOrderInfos

                            // Lists linked equipment ordered by the equipment's own
                            // EquipmentOrder. Because EquipmentOrder is also in the GROUP BY, MIN
                            // returns that row's own value, and two items with the same name but
                            // different orders stay separate.
                            sql = @"
								SELECT 
									PV.Equipment.Name,
									MIN(PV.Equipment.EquipmentOrder) AS EquipmentOrder,
                                    PV.ActionSupport_Equipment.ActionId          AS ACTION_ID
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId ";
                            if (actionId != Guid.Empty)
                            {
                                sql += " AND PV.ActionSupport_Equipment.ActionId = @ActionId ";
                            }
                            if (supportId != Guid.Empty)
                            {
                                sql += " AND PV.ActionSupport_Equipment.SupportId = @SupportId ";
                            }
                            sql += @"		
									GROUP BY PV.Equipment.Name, PV.Equipment.EquipmentOrder, PV.ActionSupport_Equipment.ActionId
									ORDER BY EquipmentOrder;  ";


                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (supportId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, EquipmentOrder and ACTION_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion
                        // Uses PlotId and ActionId.
                        case PlotActionCalculatedPlotInfoLevel.PlotCadastralOrder:
                            #region Requète Cadastral Order

                            // Returns the cadastral order of each cadastral plot linked to @PlotId
                            // on the supports of the action, sorted by CadastralOrder. The WHERE
                            // test on Plot_CadastralPlot.PlotId drops rows where the LEFT joins
                            // found no link, so a plot without cadastral plots returns no rows.
                            sql = @"SELECT
                                            PV.Action.Id                    AS ACTION_ID,
                                            PV.Plot.SupportId               AS SUPPORT_ID,
											PV.CadastralPlot.CadastralOrder AS CADASTRAL_ORDER
								    FROM
                                            PV.Action
                                            INNER JOIN PV.ActionSupport ON (PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId)
                                            INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)										
                                            LEFT OUTER JOIN PV.Plot_CadastralPlot ON (PV.Plot_CadastralPlot.PlotId = PV.Plot.Id AND PV.Plot_CadastralPlot.DomainId = PV.Plot.DomainId)
                                            LEFT OUTER JOIN PV.CadastralPlot ON (PV.CadastralPlot.Id = PV.Plot_CadastralPlot.CadastralPlotId AND PV.CadastralPlot.DomainId = PV.Plot_CadastralPlot.DomainId)
								    WHERE ";

                            // The optional action condition is written first and ends with AND, so
                            // the mandatory domain condition that follows completes the expression
                            // either way.
                            if (actionId != Guid.Empty)
                            {
                                sql += @" PV.Action.Id = @ActionId
                                          AND ";
                            }

                            sql += @"    PV.Action.DomainId = @DomainId
                                         AND
                                         PV.Plot_CadastralPlot.PlotId = @PlotId
                                    ORDER BY
                                         PV.CadastralPlot.CadastralOrder ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // @PlotId is always bound because the plot condition is always in the
                            // text; this level depends on the filter's PlotId being set.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives ACTION_ID, SUPPORT_ID and CADASTRAL_ORDER,
                                // one row per action, support and cadastral link.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses ActionId and SupportId.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionAssistantLaborCount:
                            #region Requète PlotActionSupportAssistantLaborCount

                            // Lists linked thirds with the ROPONumber from FarmLabor. The LEFT
                            // join keeps thirds without a FarmLabor row, and their ROPONumber is
                            // NULL. Because ROPONumber is in the grouping, a third with several
                            // FarmLabor rows carrying different numbers yields one row per number.
                            sql = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
									MIN(PV.ActionSupport_Third.SupportOrder)    AS Minimum,
                                    PV.ActionSupport_Third.ActionId             AS ACTION_ID,
                                    PV.FarmLabor.ROPONumber                     AS ROPONumber
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
                                    LEFT OUTER JOIN PV.FarmLabor ON (PV.FarmLabor.FarmLaborId = PV.Third.Id AND PV.FarmLabor.DomainId = PV.Third.DomainId)
								WHERE
									PV.Third.DomainId = @DomainId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += " AND PV.ActionSupport_Third.ActionId = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                sql += " AND PV.ActionSupport_Third.SupportId = @SupportId ";
                            }
                            // ROPONumber must be in the GROUP BY because it is selected without an
                            // aggregate; ORDER BY then sorts on the Minimum alias.
                            sql += " GROUP BY PV.Third.Name,PV.Third.FirstName, PV.FarmLabor.ROPONumber , PV.ActionSupport_Third.ActionId\r\n" +
                                   "									  ORDER BY Minimum; ";

							command = connectLocal.CreateSqlCommand(sql);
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

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, FirstName, Minimum, ACTION_ID and
                                // ROPONumber.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses ActionId and SupportId.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionAssistantLaborValidityCount:
                            #region Requète PlotActionSupportAssistantLaborCount

                            // Adds the FarmLabor ExpirationDate to the previous listing and to its
                            // grouping, so each distinct number and expiry pair of a third gives
                            // its own row. Both values are NULL when the third has no FarmLabor
                            // row.
                            sql = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
									MIN(PV.ActionSupport_Third.SupportOrder)    AS Minimum,
                                    PV.ActionSupport_Third.ActionId             AS ACTION_ID,
                                    PV.FarmLabor.ROPONumber                     AS ROPONumber,
                                    PV.FarmLabor.ExpirationDate                     AS ExpirationDate
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
                                    LEFT OUTER JOIN PV.FarmLabor ON (PV.FarmLabor.FarmLaborId = PV.Third.Id AND PV.FarmLabor.DomainId = PV.Third.DomainId)
								WHERE
									PV.Third.DomainId = @DomainId ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += " AND PV.ActionSupport_Third.ActionId = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                sql += " AND PV.ActionSupport_Third.SupportId = @SupportId ";
                            }
                            sql += " GROUP BY PV.Third.Name,PV.Third.FirstName, PV.FarmLabor.ROPONumber , PV.FarmLabor.ExpirationDate , PV.ActionSupport_Third.ActionId\r\n" +
                                   "									  ORDER BY Minimum; ";

                            command = connectLocal.CreateSqlCommand(sql);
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

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, FirstName, Minimum, ACTION_ID,
                                // ROPONumber and ExpirationDate.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses ActionId only; a SupportId in the filter does not narrow this
                        // listing.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionToolEquipmentEfficacyInfos:
                            #region Requète ToolEquipmentInfos

                            // Lists the action's equipment with HorsePower. The lowest
                            // SupportOrder is returned under the alias EquipmentOrder and used for
                            // sorting. The grouping also includes the column
                            // PV.Equipment.EquipmentOrder, so same-named items whose own order
                            // differs stay on separate rows.
                            sql = @"
								SELECT 
									PV.Equipment.Name,
									MIN(PV.ActionSupport_Equipment.SupportOrder)            AS EquipmentOrder,
                                    PV.ActionSupport_Equipment.ActionId         AS ACTION_ID,
                                    PV.Equipment.HorsePower                     AS HorsePower
                                    
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId ";
                            if (actionId != Guid.Empty)
                            {
                                sql += " AND PV.ActionSupport_Equipment.ActionId = @ActionId ";
                            }
                            sql += @"		
									GROUP BY PV.Equipment.Name, PV.Equipment.EquipmentOrder, PV.ActionSupport_Equipment.ActionId, PV.Equipment.HorsePower
									ORDER BY EquipmentOrder;  ";


                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, EquipmentOrder, ACTION_ID and
                                // HorsePower.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Equipment capacity with its unit per action. The unit may belong to the
                        // domain or to the shared reference domain sent as @LanlavikDomainId.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionToolEquipmentDoseInfos:
                            #region Requète ToolEquipmentInfos

                            // Lists the action's equipment with Capacity, the unit's Conversion
                            // and a unit label. The label is the fragment returned by
                            // SqlQueryService.GetResourceString for SymbolResourceId, falling back
                            // to Symbol when that fragment is NULL. The LEFT join keeps equipment
                            // without a capacity unit, with NULL Conversion and Unit. Every unit
                            // column used in the SELECT list appears in the GROUP BY.
                            sql = @"
								SELECT 
									PV.Equipment.Name,
									MIN(PV.ActionSupport_Equipment.SupportOrder)    AS EquipmentOrder,
                                    PV.ActionSupport_Equipment.ActionId             AS ACTION_ID,
                                    PV.Equipment.Capacity                           AS Capacity,
                                    PV.Unit.Conversion                              AS Conversion,
                                    ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS Unit
                                    
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
                                    LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = PV.Equipment.CapacityUnitId  AND (PV.Unit.DomainId = PV.Equipment.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))
                                WHERE
									PV.Equipment.DomainId = @DomainId ";
                            // As in the efficacy listing, only the action narrows the result;
                            // SupportId is not applied.
                            if (actionId != Guid.Empty)
                            {
                                sql += " AND PV.ActionSupport_Equipment.ActionId = @ActionId ";
                            }
                            sql += @"		
									GROUP BY PV.Equipment.Name, PV.Equipment.EquipmentOrder, PV.ActionSupport_Equipment.ActionId, PV.Equipment.Capacity, PV.Unit.Conversion, PV.Unit.SymbolResourceId, PV.Unit.Symbol
									ORDER BY EquipmentOrder;  ";


                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // @LanlavikDomainId lets units of the reference domain be joined next
                            // to the domain's own units.
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            if (actionId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, EquipmentOrder, ACTION_ID, Capacity,
                                // Conversion and Unit.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses PlotId, ActionId and HarvestYearId.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionSubstanceQuantity:
                            #region Requète SUBSTANCE QUANTITE

                            // Computes active-substance quantities per action in one batch. Rows
                            // are first gathered into the @PlotActionActiveSubstances table
                            // variable and then summed by name and action. This first SELECT
                            // covers supplies with IsLocked = 0, using the domain's own
                            // compositions and substances. Each quantity is (Quantity /
                            // Conversion) * Concentration * Conversion; with Quantity 2,
                            // Conversion 1000 and Concentration 0.5 this gives 0.002 * 0.5 * 1000
                            // = 1, the same as 2 * 0.5.
                            sql = @" DECLARE @PlotActionActiveSubstances TABLE (
								        Name nvarchar(200),  
								        Quantity decimal(18,7),
                                            ActionId uniqueidentifier);

                        INSERT INTO @PlotActionActiveSubstances                        
                        SELECT DISTINCT
			                PV.ActiveSubstance.Name,
			                (PV.ActionSupport_Supply.Quantity / PV.Unit.Conversion) * PV.PhytoComposition.Concentration * PV.Unit.Conversion,
                            PV.Action.Id
		                FROM
                            PV.ActionSupport_Supply
			                INNER JOIN PV.Action ON PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.DomainId = PV.Action.DomainId
			                INNER JOIN PV.Supply ON PV.ActionSupport_Supply.SupplyId = PV.Supply.Id AND PV.ActionSupport_Supply.DomainId = PV.Supply.DomainId
			                INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
			                INNER JOIN PV_System.SupplyKind ON PV.Supply.SupplyKindId = PV_System.SupplyKind.Id AND PV_System.SupplyKind.DomainId = @LanlavikDomainId
			                INNER JOIN PV.PhytoComposition ON PV.PhytoComposition.DomainId = PV.Supply.DomainId AND PV.Supply.Id = PV.PhytoComposition.PhytoId
			                INNER JOIN PV.ActiveSubstance ON (PV.ActiveSubstance.Id = PV.PhytoComposition.ActiveSubstanceId AND PV.ActiveSubstance.DomainId = PV.PhytoComposition.DomainId)
                            INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
		                WHERE
	                        PV.ActionSupport_Supply.DomainId = @DomainId
                            AND PV.Supply.IsLocked = 0 	                           
			                AND PV.ActiveSubstance.Id IS NOT NULL ";

                            // These optional filters apply to the first branch. The same three are
                            // repeated for the second branch after the UNION, and both copies must
                            // stay identical for the totals to cover the same actions.
                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                sql += " AND PV.Plot.Id = @PlotId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += " AND PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                            }

                            // The second branch covers supplies with IsLocked = 1. It finds their
                            // compositions in the reference domain through the supply's
                            // NationalSupplyId, then maps each reference substance to the domain
                            // substance whose NationalActiveSubstanceId matches. UNION removes
                            // duplicate rows within and across the two branches, so identical
                            // name, quantity and action rows are kept only once before the sum.
                            sql += @"

                        UNION

                        SELECT DISTINCT
			                ActiveSubstance_REF.Name,
			                (PV.ActionSupport_Supply.Quantity / PV.Unit.Conversion) * PhytoComposition_REF.Concentration * PV.Unit.Conversion,
                            PV.Action.Id
		                FROM
                            PV.ActionSupport_Supply
			                INNER JOIN PV.Action ON PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.DomainId = PV.Action.DomainId
			                INNER JOIN PV.Supply ON PV.ActionSupport_Supply.SupplyId = PV.Supply.Id AND PV.ActionSupport_Supply.DomainId = PV.Supply.DomainId
			                INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
			                INNER JOIN PV_System.SupplyKind ON PV.Supply.SupplyKindId = PV_System.SupplyKind.Id AND PV_System.SupplyKind.DomainId = @LanlavikDomainId
			                INNER JOIN PV.PhytoComposition AS PhytoComposition_REF ON PhytoComposition_REF.DomainId = @LanlavikDomainId AND PV.Supply.NationalSupplyId = PhytoComposition_REF.PhytoId
			                INNER JOIN PV.ActiveSubstance AS ActiveSubstance_REF ON (ActiveSubstance_REF.NationalActiveSubstanceId = PhytoComposition_REF.ActiveSubstanceId AND ActiveSubstance_REF.DomainId = @DomainId)	
			                INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
                        WHERE
                            PV.ActionSupport_Supply.DomainId = @DomainId
                            AND PV.Supply.IsLocked = 1
			                AND ActiveSubstance_REF.Id IS NOT NULL ";
                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                sql += " AND PV.Plot.Id = @PlotId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += " AND PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            // The semicolon ends the INSERT, so the final SELECT runs as a
                            // separate statement of the same batch; it is the only statement that
                            // returns rows.
                            sql += " ; ";

                            // Example: for one action, rows (S1, 1.0) and (S1, 0.5) coming from
                            // two different supplies give NOM_SUBSTANCE S1 with QUANTITE_SUBSTANCE
                            // 1.5.
                            sql += @" SELECT 
	                                    Name AS NOM_SUBSTANCE,
                                        SUM(Quantity) AS QUANTITE_SUBSTANCE,
                                        ActionId AS ACTION_ID
                                      FROM @PlotActionActiveSubstances
                                      GROUP BY Name, ActionId ";


                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // @LanlavikDomainId is needed by both branches: for the supply kind
                            // join and, in the second branch, for the reference compositions.
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives NOM_SUBSTANCE, QUANTITE_SUBSTANCE and
                                // ACTION_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion

                        // Uses PlotId, ActionId and HarvestYearId.
                        case PlotActionCalculatedPlotInfoLevel.GrazingDateIfAvailable:
                            #region Requête GrazingDateIfAvailable
                            // For each approved phyto action and support, finds the start date of
                            // a grazing action that directly follows it. @PlotActions collects one
                            // row per action and support, and its IDENTITY column ActionOrder
                            // numbers the rows in insertion order; the final SELECT compares
                            // neighbouring rows through that number.
                            sql = @"
                                DECLARE @PlotActions TABLE (
                                    ActionOrder INT IDENTITY(1,1),
                                    ActionId uniqueidentifier,
                                    SupportId uniqueidentifier,
                                    StartingDate datetime2(2),
                                    NationalOperationId uniqueidentifier
                                );

                                WITH CTE AS (
	                                SELECT 
	                                    ROW_NUMBER() OVER (
                                            PARTITION BY 
                                                PV.ActionSupport.ActionId, 
                                                PV.ActionSupport.SupportId
                                            ORDER BY 
				                                PV.Action.StartingDate, 
				                                PV.Action.ActionOrder,
				                                PV.ActionSupport_Supply.SupportOrder DESC
                                        ) AS row_num,
		                                PV.ActionSupport.ActionId,
		                                PV.ActionSupport.SupportId,
		                                PV.Action.StartingDate, 
		                                PV.Action.ActionOrder,
		                                Operation.NationalId AS NationalOperationId
	                                FROM
		                                PV.Action
                                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
		                                INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
	                                    INNER JOIN PV.Operation ON (PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId)
                                        LEFT OUTER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId
				                            AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId
				                            AND PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId)
                                        LEFT OUTER JOIN PV.Supply ON (PV.Supply.Id = PV.ActionSupport_Supply.SupplyId AND PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId)
                                        LEFT OUTER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                        LEFT OUTER JOIN PV_System.SupplyCategory ON PV_System.SupplyCategory.Id = PV_System.SupplyKind.SupplyCategoryId
                                    WHERE 
		                                PV.ActionSupport.DomainId = @DomainId ";

                            // Optional filters go inside the CTE's WHERE, before the status and
                            // operation-or-category conditions appended next, so they limit both
                            // the phyto and the grazing actions.
                            if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                sql += @"
			                            AND PV.Plot.Id = @PlotId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += @"
			                            AND PV.Action.Id = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                sql += @"
	                            	AND PV.Action.HarvestYearId = @HarvestYearId ";
                            }
                            // row_num = 1 keeps one row per action and support, since the supply
                            // joins can repeat it. Rows are inserted sorted by StartingDate and
                            // then ActionOrder, so the IDENTITY numbers follow that order. Without
                            // any grazing row, every phyto row gets a NULL GRAZING_DATE. Otherwise
                            // a phyto row takes the StartingDate of the next numbered row only
                            // when that row is grazing. Example: phyto A (1), phyto B (2), grazing
                            // G (3): A gets NULL, B gets G's date.
                            sql += @"   
                                AND PV.Action.ActionStatusId = @ActionStatusId
                                /* Uniquement les interventions phyto ou opération = 'Pâturage' */
                                AND (Operation.NationalId = @NationalOperationId OR PV_System.SupplyCategory.Id = @SupplyCategoryId)
                            )

                            /* On ne garde qu'une seule ligne pour ne pas avoir de doublons et on trie sur la date de l'intervention et l'ordre (comme dans l'IFM) */
                            INSERT INTO  @PlotActions
                            SELECT 
                                ActionId,
	                            SupportId,
	                            StartingDate,
	                            NationalOperationId
                            FROM CTE
                            WHERE row_num = 1
                            ORDER BY StartingDate, ActionOrder;

                            /* On ne retournera des infos que pour les interventions phytos, les interventions Pâturage servent uniquement à déterminer la date de remise en pâturage */
                            IF((SELECT COUNT(ActionId) FROM @PlotActions WHERE NationalOperationId = @NationalOperationId) = 0) 
	                            SELECT 
                                    ActionId        AS ACTION_ID,
                                    SupportId       AS SUPPORT_ID,
	                                NULL            AS GRAZING_DATE
	                            FROM @PlotActions
                                WHERE NationalOperationId <> @NationalOperationId;
                            ELSE
	                            SELECT 
                                    PA.ActionId        AS ACTION_ID,
		                            PA.SupportId       AS SUPPORT_ID,
		                            (CASE WHEN GD.StartingDate IS NULL THEN NULL ELSE GD.StartingDate END) AS GRAZING_DATE
	                            FROM @PlotActions PA
                                    /* Jointure pour déterminer la date de remise en pâturage */
		                            LEFT JOIN @PlotActions GD ON (GD.ActionOrder = PA.ActionOrder + 1 AND GD.NationalOperationId = @NationalOperationId)
                                WHERE PA.NationalOperationId <> @NationalOperationId;
                            ";

                            command = connectLocal.CreateSqlCommand(sql);
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The status id is the one GetActionStatusesId returns for APPROVED,
                            // and it limits both kinds of action in the CTE.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(Action.ActionStatuses.APPROVED)));

                            // Opération de pâturage
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@NationalOperationId", new Guid("3679F276-284D-416E-9F70-BF3EB0CC6322")));
                            // A row enters the CTE when its operation's national id equals
                            // @NationalOperationId or when one of its supplies belongs to this
                            // category, bound from the PHYTO enum through Convert.ToInt32.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", Convert.ToInt32(Common.Supply.SupplyCategories.PHYTO)));
                            

							if (!GuidHelper.IsNullOrEmpty(plotId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                            }
                            if (!GuidHelper.IsNullOrEmpty(harvestyearId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyearId));
                            }

                            // This case has no inner try/catch, so a SqlException from the batch
                            // goes straight to the outer catch, which records it and rethrows.
                            reader = command.ExecuteReader(CommandBehavior.Default);

                            // On construit un datatable à partir du résultat
                            DataTable dtResultGrazingDate = new DataTable();
                            dtResultGrazingDate.Locale = CultureInfo.CurrentCulture;
                            // The table receives ACTION_ID, SUPPORT_ID and GRAZING_DATE; the
                            // grazing rows themselves are never returned.
                            dtResultGrazingDate.Load(reader);
                            reader.Close();
                            return dtResultGrazingDate;
                        #endregion

                        // Uses ActionId and SupportId.
                        case PlotActionCalculatedPlotInfoLevel.PlotActionOwnedEquipmentInfos:
                            #region Requète OwnedEquipmentInfos

                            // Same listing as the tool equipment level, restricted to equipment
                            // whose Property column equals 1.
                            sql = @"
								SELECT 
									PV.Equipment.Name,
									MIN(PV.ActionSupport_Equipment.SupportOrder) AS Minimum,
                                    PV.ActionSupport_Equipment.ActionId          AS ACTION_ID
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId
                                    AND
                                    PV.Equipment.Property = 1 ";
                            if (!GuidHelper.IsNullOrEmpty(actionId))
                            {
                                sql += " AND PV.ActionSupport_Equipment.ActionId = @ActionId ";
                            }
                            if (!GuidHelper.IsNullOrEmpty(supportId))
                            {
                                sql += " AND PV.ActionSupport_Equipment.SupportId = @SupportId ";
                            }
                            sql += @"		
									GROUP BY PV.Equipment.Name, PV.ActionSupport_Equipment.ActionId
									ORDER BY Minimum;  ";


                            command = connectLocal.CreateSqlCommand(sql);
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

                            // On execute la requète SQL
                            try
                            {
                                reader = command.ExecuteReader(CommandBehavior.Default);

                                // On construit un datatable à partir du résultat
                                DataTable dtResult = new DataTable();
                                dtResult.Locale = CultureInfo.CurrentCulture;
                                // The table receives Name, Minimum and ACTION_ID.
                                dtResult.Load(reader);
                                reader.Close();
                                return dtResult;
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);

                                throw;
                            }
                        #endregion
						// Uses SupportId only.
						case PlotActionCalculatedPlotInfoLevel.PlotActionIsSeedTreatment:
							#region Requête IsSeedTreatment

							// Hands the work to IsSeedTreatmentLoader with only the support id;
							// the action, plot and year filters play no part.
							return new Lanlavik.PV.Engine.DataAccess.Loaders.Actions.IsSeedTreatmentLoader(businessResult, connectLocal, supportId).Execute();

						#endregion

					}
                }

                catch (SqlException e)
                {
                    // Catches SqlExceptions that reach this level, including those from the
                    // grazing-date batch and the delegated loaders and helpers. It records them in
                    // businessResult and rethrows them unchanged.
                    SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(e, businessResult);

                    throw;
                }
                finally
                {
                    // Runs on every exit from the try block, including each return inside the
                    // switch and every rethrow, so the local connection is released on every path.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Reached only when the switch completes without returning: either infoLevel matches
            // none of the cases above, or a DAR level found no approved phyto use.
            return null;
        }


    }
}
