/*
 * Stores, loads, updates and deletes measurement units in PV.Unit together with their per-domain
 * flags in PV.UnitVisibility, inside transactions and with failures reported through
 * BusinessResult objects. AddUnits, DeleteUnits and LoadUnits each open their own Connect.
 * UpdateUnits and UpdateOrAddUnitVisibilities instead work through a DataAccessSession built on
 * the Connect property and the shared BR result. UpdateUnits hands each unit to a second instance
 * that shares its connection and BR, so the visibility upsert runs in the same session. Deletion
 * first asks UnitRuleService which units are still in use. Those units are only hidden by zeroing
 * their visibility flags, and the rest are physically deleted along with their associations.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Core.List.Unit
{
  #region Interface
  /// <summary>Dal component ALL   Class UnitDalService</summary>
  public class UnitDalService
	{
		#region Fields

		/// <summary>field _br </summary>
		private BusinessResult _br = null;

        #endregion

        #region Properties
        /// <summary>SyncConcept used by Sync module</summary>
        public static Common.Sync.SyncConcept SyncConcept
        {
            // Every sync helper call in this class receives this concept, so sync context and
            // locks are recorded under Unit.
            get { return Common.Sync.SyncConcept.Unit; }
        }

        /// <summary>
        /// Created lazily on first read, so callers never see null; the setter lets another
        /// instance share one result, as UpdateUnits does for its helper.
        /// </summary>
        public BusinessResult BR
        {
          get
          {
            if (_br == null)
            {
                _br = new BusinessResult();
            }
            return _br;
          }
          // Assigning null is allowed; the next read then creates a fresh, empty result.
          set { _br = value; }
        }

        /// <summary>
        /// Read only by UpdateUnits and UpdateOrAddUnitVisibilities, which pass it to
        /// DataAccessSession; AddUnits, DeleteUnits and LoadUnits ignore it and open their own
        /// Connect.
        /// </summary>
        public ConnectBase Connect { get; set; }
        #endregion
        #region Methods
        #region SqlMethods
        /// <summary>Add Units into the DataBase with the special Sql scenario</summary>
        /// <param name="units">List of units</param>
        /// <param name="unitFilter">The filter in which the Unit came from</param>
        /// <param name="businessResult">The BusinessResult in which to add possible errors after a try to add</param>
        public void AddUnits(UnitCollection units, UnitFilter unitFilter, BusinessResult businessResult)
        {
            // Null units or filter is rejected before any connection or transaction is opened.
            ParameterHelper.CheckNullParameter(units, "units");
            ParameterHelper.CheckNullParameter(unitFilter, "unitFilter");
            // The sync parameter check receives whether the filter is a sync request.
            SyncSqlQueryService.CheckSyncNullParameter(unitFilter.FilterInfoLevels == FilterInfoLevels.SyncRequest);

            // Violations are recorded in the result passed in, or in a new one when none is given.
            businessResult ??= new BusinessResult();
            // Each unit becomes one PV.Unit row, stored in the current domain supplied by
            // CreateDomainIdParameter.
            const string SqlText = @" INSERT INTO PV.Unit (Id,DomainId,Name,Symbol,Conversion, UnitKindCode, UnitUsageCode, UnitSystemKindCode, Code ) 
								VALUES (@UnitId,@DomainId,@Name,@Symbol,@Conversion, @UnitKindCode, @UnitUsageCode, @UnitSystemKindCode, @Code );";

            // A matching PV.UnitVisibility row is inserted right after each unit row, so a newly
            // added unit always has its usage flags for the current domain.
            const string SqlTextVisibility = @" INSERT INTO PV.UnitVisibility (UnitId, DomainId, IsHarvestUsed, IsSupplyUsed, IsEquipmentUsed, IsPlotUsed)
								VALUES (@UnitId, @DomainId, @IsHarvestUsed, @IsSupplyUsed, @IsEquipmentUsed, @IsPlotUsed);";

            // RequiresNew starts an independent transaction rather than joining an ambient one, so
            // the whole batch commits or rolls back on its own.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect cnMain = new Connect())
            {
                try
                {
                    cnMain.Open();

                    // An empty collection inserts nothing; the scope is then completed unless the
                    // passed result already held violations.
                    if ((units != null) && (units.Count > 0))
                    {
                        foreach (Common.List.Unit.Unit unit in units)
                        {
                            // ****** UNIT
                            try
                            {
                                // SqlCommand creation
                                using (SqlCommand sqlcmdDalUnitCreation = cnMain.CreateSqlCommand(SqlText))
                                {
                                    // Clear parameters and re-create parameters
                                    sqlcmdDalUnitCreation.Parameters.Clear();

                                    // id
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", unit.Id));

                                    // DomainId
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    // Name
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", unit.Name, false));

                                    // Symbol
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateStringParameter("@Symbol", unit.Symbol, false));

                                    // Conversion
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Conversion", unit.Conversion));

									// UnitKindCode
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitKindCode", unit.UnitKind.StringValueOf(), false));

									// UnitUsageCode
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitUsageCode", unit.UnitUsage.StringValueOf(), false));

									// UnitSystemKindCode
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitSystemKindCode", unit.UnitSystemKind.StringValueOf(), false));

									// Code
                                    sqlcmdDalUnitCreation.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", unit.Code, false));

                                    // Sync context is applied only to the PV.Unit insert; the
                                    // visibility insert below carries none.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlcmdDalUnitCreation);

                                    sqlcmdDalUnitCreation.ExecuteNonQuery();
                                }

		                        // The visibility command reuses unit.Id, so it relies on the unit
		                        // insert above having run first on the same connection.
		                        using (SqlCommand sqlcmdDalVisibility = cnMain.CreateSqlCommand(SqlTextVisibility))
		                        {
		                            // Clear parameters and re-create parameters
		                            sqlcmdDalVisibility.Parameters.Clear();

		                            // id
		                            sqlcmdDalVisibility.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", unit.Id));

		                            // DomainId
	                                sqlcmdDalVisibility.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

		                            // IsHarvestUsed
	                                sqlcmdDalVisibility.Parameters.Add(SqlQueryService.CreateIntParameter("@IsHarvestUsed", unit.IsHarvestUsed));

		                            // IsSupplyUsed
	                                sqlcmdDalVisibility.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSupplyUsed", unit.IsSupplyUsed));

		                            // IsEquipmentUsed
									sqlcmdDalVisibility.Parameters.Add(SqlQueryService.CreateIntParameter("@IsEquipmentUsed", unit.IsEquipmentUsed));

		                            // IsPlotUsed
									sqlcmdDalVisibility.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPlotUsed", unit.IsPlotUsed));

		                            // The four flags are sent as ints taken directly from the unit
		                            // object, so no defaulting happens here.
		                            sqlcmdDalVisibility.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The failing unit is passed to the handler so the violation can
                                // be tied to that specific entity.
                                new SqlDataExceptionHandler<Common.List.Unit.Unit>().Analyze(sqlException, unit, businessResult);
                                // Rethrowing stops the loop, so units after the failing one are
                                // never inserted; the outer catch then receives the same
                                // exception.
                                throw;
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // Catches the rethrown per-unit failure as well as failures from Open, so a
                    // SQL error never escapes the method and ends up as violations in
                    // businessResult instead.
                    new SqlDataExceptionHandler<Common.List.Unit.Unit>().Analyze(sqlException, businessResult);
                }

                // Violations already present in a caller-supplied result also block the commit;
                // disposing the scope without Complete rolls back every insert of the batch.
                if (!businessResult.HasViolations())
                    ts.Complete();
            }
        }


        /// <summary>Delete Units from the DataBase with the special Sql scenario</summary>
        /// <param name="unitIds">List of unit Id to delete</param>
        /// <param name="unitFilter">The filter in which the Unit came from</param>
        /// <param name="businessResult">The BusinessResult in which to add possible errors after a try to add</param>
        public void DeleteUnits(List<Guid> unitIds, UnitFilter unitFilter, BusinessResult businessResult)
        {
            // Null arguments are rejected; an empty list is accepted and handled just below.
            ParameterHelper.CheckNullParameter(unitIds, "unitIds");
            ParameterHelper.CheckNullParameter(unitFilter, "unitFilter");
            SyncSqlQueryService.CheckSyncNullParameter(unitFilter.FilterInfoLevels == FilterInfoLevels.SyncRequest);

            // usedUnitIds collects units that are still referenced and will only be hidden, while
            // unitIdsTodelete holds the ones that will really be removed.
            List<Guid> usedUnitIds = new List<Guid>();
            List<Guid> unitIdsTodelete = new List<Guid>();

            if (businessResult == null)
                businessResult = new BusinessResult();

            // An empty list returns before any rule check or connection, leaving businessResult
            // untouched.
            if (!(unitIds.Any()))
                return;

            #region Check
            // Test for Core delete
            BusinessResult checkBR;
            // The usage check fills checkBR, whose violations are merged into the caller's result
            // so the caller sees which units could not be removed.
            new UnitRuleService().CheckUnitsUsed(unitIds, out checkBR);
            businessResult.Merge(checkBR);

            // Copies every requested id into unitIdsTodelete; ids found to be in use are then
            // moved out of it.
            CloneableManager.DeepCopy(unitIds, unitIdsTodelete);

            #region Check using error
            // Only UsingError violations move an id; for example, with ids A, B and C where B is
            // used, usedUnitIds becomes [B] and unitIdsTodelete becomes [A, C].
            if (checkBR.HasViolations())
            {
                foreach (BusinessViolation businessViolation in checkBR.EntitiesRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                {
                    usedUnitIds.Add((Guid)businessViolation.EntityRefKey["Id"]);
                    unitIdsTodelete.Remove((Guid)businessViolation.EntityRefKey["Id"]);
                }
            }
            #endregion
            #endregion

            // A new independent transaction covers the hiding, the deletes and the association
            // cleanup together.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect cnMain = new Connect())
            {
                try
                {
                    // The three statements below take their id lists as table-valued parameters,
                    // so a single command handles the whole batch.
                    cnMain.Open();

                    // ******** UNIT
                    #region Used Unit
                    const string SqlUsedUnitDelete = @"DELETE PV.Unit 
															FROM 
																PV.Unit 
															WHERE
																PV.Unit.Id IN 
																	(SELECT Id 
																		FROM @unitIds) 
																AND 
																	DomainId = @DomainId;";

                    // Visibility rows are removed before the unit rows themselves, so no
                    // UnitVisibility row is left pointing at a deleted unit.
                    const string SqlUsedUnitVisibilityDelete = @"DELETE PV.UnitVisibility 
																					FROM 
																						PV.UnitVisibility
																					WHERE 
																						PV.UnitVisibility.UnitId IN 
																							(SELECT Id 
																								FROM @unitIds) 
																						AND 
																							PV.UnitVisibility.DomainId = @DomainId;";

                    // Used units are hidden rather than deleted: all four flags are set to 0 for
                    // the current domain only.
                    const string SqlUsedUnitVisibilityUpdateIsHarvestUsedIsSupplyUsedIsEquipmentUsedIsPlotUsed = @"UPDATE PV.UnitVisibility SET IsHarvestUsed = 0, IsSupplyUsed = 0, IsEquipmentUsed = 0, IsPlotUsed = 0  
																							WHERE (UnitId IN 
																										(SELECT Id 
																											FROM @usedUnitIds) AND DomainId = @DomainId);";

                    #region If Unit used
                    // The hiding step runs only when at least one id was reported as in use.
                    if (usedUnitIds.Count > 0)
                    {
                        // Matches every visibility row for the used ids in the current domain in
                        // one statement.
                        using (SqlCommand sqlcmdUsedUnitUpdateIsHarvestUsedIsSupplyUsedIsEquipmentUsedIsplotused = cnMain.CreateSqlCommand(SqlUsedUnitVisibilityUpdateIsHarvestUsedIsSupplyUsedIsEquipmentUsedIsPlotUsed))
                        {
                            //DomainId
                            sqlcmdUsedUnitUpdateIsHarvestUsedIsSupplyUsedIsEquipmentUsedIsplotused.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            //usedUnitid
                            sqlcmdUsedUnitUpdateIsHarvestUsedIsSupplyUsedIsEquipmentUsedIsplotused.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedUnitIds", usedUnitIds));

                            sqlcmdUsedUnitUpdateIsHarvestUsedIsSupplyUsedIsEquipmentUsedIsplotused.ExecuteNonQuery();
                        }

                        #region Sync check
                        // Only sync requests lock the hidden units with the sync context, one
                        // record at a time.
                        if (unitFilter.FilterInfoLevels == FilterInfoLevels.SyncRequest)
                        {
                            foreach (Guid unitIdUnlockSync in usedUnitIds)
                            {
                                BusinessResult businessResultUnlockUnitSync = new BusinessResult();
                                // Each lock gets its own result, so a failure can be detected per
                                // unit before it is merged into the caller's result.
                                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Unit", new List<TableKeyColumn> { new TableKeyColumn() { Name = "Id", Value = unitIdUnlockSync.ToString() } }, cnMain, businessResultUnlockUnitSync);
                                if(businessResultUnlockUnitSync.HasViolations())
                                {
                                    businessResult.Merge(businessResultUnlockUnitSync);
                                    // Returning inside the using block disposes the scope without
                                    // Complete, so the flag updates above are rolled back too.
                                    return;
                                }
                            }
                        }
                        #endregion
                    }
                    #endregion

                    #region Unused Unit
                    // Skipped entirely when every requested unit turned out to be in use.
                    if (unitIdsTodelete.Count > 0)
                    {
                        // Deletes the visibility rows of the unused units first, matching the
                        // order set by the statements above.
                        using (SqlCommand sqlcmdUnitVisibilityDelete = cnMain.CreateSqlCommand(SqlUsedUnitVisibilityDelete))
                        {
                            //DomainId
                            sqlcmdUnitVisibilityDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            //unitid
                            sqlcmdUnitVisibilityDelete.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unitIds", unitIdsTodelete));

                            sqlcmdUnitVisibilityDelete.ExecuteNonQuery();
                        }

                        // Removes the unused units themselves, restricted to the current domain.
                        using (SqlCommand sqlcmdUnitSupprimer = cnMain.CreateSqlCommand(SqlUsedUnitDelete))
                        {
                            //DomainId
                            sqlcmdUnitSupprimer.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            //unitIds
                            sqlcmdUnitSupprimer.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unitIds", unitIdsTodelete));

                            // Sync context is attached only to the PV.Unit delete, not to the
                            // visibility delete.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlcmdUnitSupprimer);

                            sqlcmdUnitSupprimer.ExecuteNonQuery();
                        }

                        // delete the associations of the deleted units
                        BusinessResult ieDalResult = new BusinessResult();

                        // Associations keyed on the deleted unit ids are removed on the same
                        // connection, so they share this transaction.
                        IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, unitIdsTodelete, Common.Concept.Unit, cnMain, ieDalResult);

                        businessResult.Merge(ieDalResult);
                    }
                    #endregion
                    #endregion
                    // UsingError violations are expected and have already been handled by hiding
                    // those units, so only other kinds of violation, such as SQL errors or other
                    // rule results, prevent the commit.
                    if (!businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                        ts.Complete();
                }

                catch (SqlException sqlException)
                {
                    // A SQL error leaves the scope uncompleted, so every change made in this call
                    // is rolled back and the error is recorded as violations.
                    new SqlDataExceptionHandler<Common.List.Unit.Unit>().Analyze(sqlException, businessResult);
                }
            }
        }

        /// <summary>Load Unit from the DataBase. The query is define with all properties of the passed filter</summary>
        /// <param name="unitFilter">The filter defining the sql scenario</param>
        /// <param name="businessResult">The BusinessResult in which to add possible errors after a try to add</param>
        /// <returns>The collection of loaded UnitCollection</returns>
        public UnitCollection LoadUnits(UnitFilter unitFilter, BusinessResult businessResult)
        {
            // Builds a single query whose WHERE clause depends on whether this is a sync request
            // and on the current sync action, then maps each row to a Unit.
            ParameterHelper.CheckNullParameter(unitFilter, "unitFilter");
            SyncSqlQueryService.CheckSyncNullParameter(unitFilter.FilterInfoLevels == FilterInfoLevels.SyncRequest);

            // Violations are recorded in the result passed in, or in a new one when none is given.
            businessResult ??= new BusinessResult();

            // Stays null when no row is read or when the query fails.
            UnitCollection unitCollection = null;
            Common.List.Unit.Unit loadedUnit = null;

            Guid? unitId;
            unitId = null;

            // Local Unit symbol and Name if exists
            string symbol;
            string name;

            #region Init Sync
            // The domain holding the referential units; any error from resolving it is kept in the
            // caller's result.
            int lanlavikDomainId = PVContextService.GetLanlavikDomain(out BusinessResult domainResult);
            businessResult.Merge(domainResult);
            // get filter domain
            int filterDomainId = SqlQueryService.GetCurrentDomainId(true);
            // Decides the sort direction of DomainId so that referential rows come first. For
            // example, with a referential domain of 5 and a current domain of 3, the order becomes
            // DESC and domain 5 sorts first; with 3 and 5, ascending order already puts it first.
            bool descending = false;

            // get the sync current action
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            // orders with domain
            if (lanlavikDomainId > filterDomainId)
            {
                // Applies only to the non-sync query; the sync branches add no ORDER BY.
                descending = true;
            }
            #endregion

            #region ParameterizedSQLRequest

            // The connection is opened outside the try block, so a failure to open is not
            // converted into a violation here.
            using (Connect cnMain = new Connect())
            {
                cnMain.Open();
                try
                {
                    // The '@'-prefixed SQL keywords are markers; the command later passes through
                    // CompleteQuery or UnmarkMainSqlWord before it runs. The LEFT JOIN leaves the
                    // visibility columns null when a unit has no row for the current domain, while
                    // the inner joins keep only units whose kind exists in the referential domain
                    // and attach the row of the solution's country.
                    string sqlTextClone = " @SELECT " +
                                        @"  PV.Unit.Id, 
                                            PV.Unit.UnitSystemKindCode,
                                            PV.Unit.DomainId, 
                                            PV.Unit.UnitKindCode, 
                                            PV.Unit.UnitUsageCode,
                                            PV.Unit.Symbol, 
                                            PV.Unit.Name,
                                            PV.Unit.Code," + SqlQueryService.GetResourceString("PV.Unit.NameResourceId", "LocalName") + "," + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId", "LocalSymbol") + @",
                                            PV.Unit.Conversion,
                                            PV.UnitVisibility.IsHarvestUsed,
                                            PV.UnitVisibility.IsSupplyUsed,
                                            PV.UnitVisibility.IsEquipmentUsed,
                                            PV.UnitVisibility.IsPlotUsed
                                        @FROM
                                            PV.Unit
                                            LEFT OUTER JOIN  PV.UnitVisibility ON PV.Unit.Id = PV.UnitVisibility.UnitId AND PV.UnitVisibility.DomainId = @DomainId
                                            INNER JOIN       PV_System.UnitKind ON PV.Unit.UnitKindCode = PV_System.UnitKind.Code AND PV_System.UnitKind.DomainId = @LanlavikDomainId
                                            INNER JOIN       PV_System.Country ON PV_System.Country.Code = @CountryCode AND PV_System.Country.DomainId = PV_System.UnitKind.DomainId ";

                    // Non-sync loads filter on domain, usage and unit system and are sorted; sync
                    // loads use the branches below.
                    if (unitFilter.FilterInfoLevels != FilterInfoLevels.SyncRequest)
                    {
                        // Keeps units from the referential or current domain whose usage is among
                        // the requested codes, in the metric system or the country's own unit
                        // system.
                        const string SqlUnitWhereText = @"
						@WHERE   
								PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId)
								AND (PV.Unit.UnitUsageCode IN (SELECT Code FROM @UnitUsageCodes))
								AND (PV.Unit.UnitSystemKindCode = @Metric
									OR PV.Unit.UnitSystemKindCode = PV_System.Country.UnitSystemKindCode)";

                        // Requires at least one visibility flag to be 1; units without a
                        // visibility row have null flags and are therefore excluded as well.
                        const string SqlUnitDefaultWhereText = " AND (PV.UnitVisibility.IsHarvestUsed = 1 OR " +
                                                                "\t\t\t\t\t\t\t\t\t\t\t\t\tPV.UnitVisibility.IsSupplyUsed = 1 OR " +
                                                                "\t\t\t\t\t\t\t\t\t\t\t\t\tPV.UnitVisibility.IsEquipmentUsed = 1 OR " +
                                                                "\t\t\t\t\t\t\t\t\t\t\t\t\tPV.UnitVisibility.IsPlotUsed  = 1) ";

                        sqlTextClone += SqlUnitWhereText;

                        // The visibility filter is added only when default settings exist and ask
                        // for visible units only.
                        if ((unitFilter.DefaultFilterSettings != null) && (unitFilter.DefaultFilterSettings.DisplayOnlyVisibleInList))
                        {
                            sqlTextClone += SqlUnitDefaultWhereText;
                        }

                        // order list with domain
                        sqlTextClone += " @ORDER BY    PV.Unit.DomainId "
                                        + (descending ? " DESC " : "") +
                                        @", 
											PV_System.UnitKind.OrderNumber, 
											PV.Unit.UnitSystemKindCode DESC, 
											PV.Unit.Conversion DESC, 
											PV.Unit.Name;";
                    }
                    else if (syncAction != SyncAction.DownGet)
                    {
                        // Sync requests that are not DownGet keep the same domain and unit-system
                        // rules but apply no usage filter and no ordering.
                        const string SqlFixText = @"
							@WHERE   
								PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId)
								AND PV_System.UnitKind.DomainId = @LanlavikDomainId
								AND (PV.Unit.UnitSystemKindCode = @Metric
									OR PV.Unit.UnitSystemKindCode = PV_System.Country.UnitSystemKindCode) ";
                        sqlTextClone += SqlFixText;

                        // The id restriction is added only for a non-empty IdsToLoad list;
                        // otherwise every matching unit is returned.
                        if ((unitFilter.SyncFilter != null) && (unitFilter.SyncFilter.IdsToLoad != null) && (unitFilter.SyncFilter.IdsToLoad.Any()))
                        {
                            // This clause and the @UnitIds parameter below are added under the
                            // same conditions, so the text and its parameters stay in step.
                            sqlTextClone += " AND PV.Unit.Id IN (SELECT Id FROM @UnitIds) ";
                        }
                    }

                    using (SqlCommand sqlcmdUnit = cnMain.CreateSqlCommand(sqlTextClone))
                    {
                        // Clear parameters and re-create parameters
                        sqlcmdUnit.Parameters.Clear();

                        sqlcmdUnit.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The country code selects the single PV_System.Country row that drives
                        // the unit-system filter.
                        sqlcmdUnit.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode(), false));

                        // Used both in the joins and in the IsReferential check while reading.
                        sqlcmdUnit.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", lanlavikDomainId));

                        // The @Metric parameter is added only when the
                        // query text references it, which is never the case for DownGet.
                        if (syncAction != SyncAction.DownGet)
                        {
                            sqlcmdUnit.Parameters.Add(SqlQueryService.CreateStringParameter("@Metric", UnitSystemKind.Metric.StringValueOf(), false));

                            #region Unit Usage
                            if (unitFilter.FilterInfoLevels != FilterInfoLevels.SyncRequest)
                            {
                                List<string> unitUsage = new List<String>(1);
                                // Default selects both distance and surface; otherwise each flag
                                // is tested bit by bit. For example, UnitSurface alone yields a
                                // single surface code, and a level with neither flag yields an
                                // empty table, which matches no row.
                                if (unitFilter.UnitInfoLevel == UnitsInfoLevels.Default || (unitFilter.UnitInfoLevel & UnitsInfoLevels.UnitDistance) == UnitsInfoLevels.UnitDistance)
                                {
                                    unitUsage.Add(UnitsInfoLevels.UnitDistance.StringValueOf());
                                }
                                if (unitFilter.UnitInfoLevel == UnitsInfoLevels.Default || (unitFilter.UnitInfoLevel & UnitsInfoLevels.UnitSurface) == UnitsInfoLevels.UnitSurface)
                                {
                                    unitUsage.Add(UnitsInfoLevels.UnitSurface.StringValueOf());
                                }
                                sqlcmdUnit.Parameters.Add(SqlQueryService.CreateStringTableParameter("@UnitUsageCodes", unitUsage));
                            }
                            #endregion
                        }

                        // Mirrors the condition under which the id clause was appended above.
                        if (unitFilter.FilterInfoLevels == FilterInfoLevels.SyncRequest
                            && syncAction != SyncAction.DownGet
                            && unitFilter.SyncFilter != null
                            && unitFilter.SyncFilter.IdsToLoad != null
                            && unitFilter.SyncFilter.IdsToLoad.Any())
                        {
                            sqlcmdUnit.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", unitFilter.SyncFilter.IdsToLoad));
                        }

                        //Remove Main option because of performance issues
                        if (unitFilter.FilterInfoLevels == FilterInfoLevels.SyncRequest
                            && unitFilter.SyncFilter is DeviceSyncFilter
                            && (unitFilter.SyncFilter as DeviceSyncFilter).SyncReferentialUnit == true)
                        {
                            // Device sync of referential units only strips the markers rather than
                            // completing the query.
                            SqlQueryService.UnmarkMainSqlWord(sqlcmdUnit);
                        }
                        else
                        {
                            // Every other case has the query completed against PV.Unit keyed by
                            // Id.
                            SqlQueryService.CompleteQuery(sqlcmdUnit, "PV.Unit", "Id");
                        }

                        using (SqlDataReader dataReader = sqlcmdUnit.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                loadedUnit = new Lanlavik.PV.Common.List.Unit.Unit();
                                // Reads the id through the sync helper and assumes it is present,
                                // since .Value is taken without a check.
                                unitId = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");
                                loadedUnit.Id = unitId.Value;
                                // Unit info

                                if (unitCollection == null)
                                    unitCollection = new UnitCollection();

                                // DownGet rows are created with only their Id set; all other
                                // fields keep their defaults.
                                if (syncAction != SyncAction.DownGet)
                                {
                                    UnitUsageKinds unitUsageKind = SqlQueryService.GetStringFromDataReader(dataReader, "UnitUsageCode").EnumValueOf<UnitUsageKinds>();
                                    // A unit is flagged as referential when it belongs to the
                                    // referential domain and as local otherwise; UpdateUnits uses
                                    // this flag to skip rewriting such rows.
                                    if (SqlQueryService.GetIntFromDataReader(dataReader, "DomainId") == lanlavikDomainId)
                                        loadedUnit.IsReferential = 1;
                                    else
                                        loadedUnit.IsReferential = 0;

                                    // The localised name and symbol come from the resource columns
                                    // built into the SELECT.
                                    name = SqlQueryService.GetStringFromDataReader(dataReader, "LocalName");

                                    symbol = SqlQueryService.GetStringFromDataReader(dataReader, "LocalSymbol");

                                    // An empty or null localisation falls back to the stored Name,
                                    // and the same rule applies to Symbol below.
                                    if (String.IsNullOrEmpty(name))
                                    {
                                        loadedUnit.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                    }
                                    else
                                    {
                                        loadedUnit.Name = name;
                                    }

                                    if (String.IsNullOrEmpty(symbol))
                                    {
                                        loadedUnit.Symbol = SqlQueryService.GetStringFromDataReader(dataReader, "Symbol");
                                    }
                                    else
                                    {
                                        loadedUnit.Symbol = symbol;
                                    }

                                    loadedUnit.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                                    // obligatoires
                                    loadedUnit.Conversion = SqlQueryService.GetDecimalFromDataReader(dataReader, "Conversion");
                                    loadedUnit.UnitKind = SqlQueryService.GetStringFromDataReader(dataReader, "UnitKindCode").EnumValueOf<UnitKinds>();
                                    loadedUnit.UnitUsage = unitUsageKind;
                                    loadedUnit.UnitSystemKind = SqlQueryService.GetStringFromDataReader(dataReader, "UnitSystemKindCode").EnumValueOf<UnitSystemKind>();
                                    // Each flag defaults to 0 and is overwritten only when the
                                    // joined visibility row supplies a value, because the LEFT
                                    // JOIN may yield nulls.
                                    int? issupplyused = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsSupplyUsed");
                                    loadedUnit.IsSupplyUsed = 0;
                                    if (issupplyused.HasValue)
                                        loadedUnit.IsSupplyUsed = issupplyused.Value;
                                    int? isharvestused = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsHarvestUsed");
                                    loadedUnit.IsHarvestUsed = 0;
                                    if (isharvestused.HasValue)
                                        loadedUnit.IsHarvestUsed = isharvestused.Value;
                                    int? isequipmentused = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsEquipmentUsed");
                                    loadedUnit.IsEquipmentUsed = 0;
                                    if (isequipmentused.HasValue)
                                        loadedUnit.IsEquipmentUsed = isequipmentused.Value;
                                    int? isplotused = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsPlotUsed");
                                    loadedUnit.IsPlotUsed = 0;
                                    if (isplotused.HasValue)
                                        loadedUnit.IsPlotUsed = isplotused.Value;
                                }
                                // Every row read is added, including DownGet rows that carry only
                                // an Id.
                                unitCollection.Add(loadedUnit);
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandler<Common.List.Unit.Unit>().Analyze(sqlException, businessResult);
                }

                // Closing is explicit here; the using block still disposes the connection
                // afterwards.
                cnMain.Close();
			}
			#endregion

			// Donnée trouvées
			if ((unitCollection != null) && (unitCollection.Count > 0))
			{
				// A non-empty result is returned as is; no rows and a caught SQL error both yield
				// null rather than an empty collection.
				return unitCollection;
			}
			return null;
		}

        /// <summary>Update Units in the DataBase with the special Sql scenario</summary>
        /// <param name="units">List of units to update</param>
        /// <param name="filterInfoLevels">The info levels of the filter in which the Units came from</param>
        public void UpdateUnits(IEnumerable<Common.List.Unit.Unit> units, FilterInfoLevels filterInfoLevels)
        {
            // The session uses the Connect property and BR, so a caller must set Connect first,
            // and every violation lands in BR.
            using (var ts = new DataAccessSession<SqlDataExceptionHandler<Common.List.Unit.Unit>>(this.Connect, BR))
            {
                // Only these five columns are rewritten; usage and unit-system codes keep their
                // stored values.
                const string SqlText = @"UPDATE PV.Unit 
SET Name = @Name
, Symbol = @Symbol
, Conversion = @Conversion
, UnitKindCode = @UnitKindCode
, Code = @Code 
WHERE Id = @UnitId 
AND DomainId = @DomainId;";

                foreach (Common.List.Unit.Unit unit in units)
                {
                    int result = -1;

                    // Referential units are never rewritten here, and result stays -1 for them.
                    if (unit.IsReferential != 1)
                    {
                        using (var sqlcmd = ts.CreateSqlCommand(SqlText))
                        {
                            // Id
                            sqlcmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", unit.Id));

                            // Name
                            sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", unit.Name, false));

                            // Code
                            sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", unit.Code, false));

                            // UnitKind
                            sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitKindCode", unit.UnitKind.StringValueOf(), false));

                            // Symbol
                            sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Symbol", unit.Symbol, false));

                            // Conversion
                            sqlcmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Conversion", unit.Conversion));

                            // DomainId
                            sqlcmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            //SyncContext
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlcmd);

                            // Execution de la requête
                            result = sqlcmd.ExecuteNonQuery().CommandResult;
                        }

                        // Stops on the first failure; leaving the using block without Complete
                        // discards the earlier updates.
                        if (!BR.IsSuccess)
                            return;
                    }



                    // Visibility is written when the update reported a positive result, or for
                    // referential units, whose flags are per domain even though their unit row is
                    // not editable here.
                    if (result > 0 || unit.IsReferential == 1)
                    {
                        // Sync requests update only the unit row and leave visibility untouched.
                        if (filterInfoLevels != FilterInfoLevels.SyncRequest)
                        {
                            // The helper shares this session's connection and BR, so its upsert
                            // joins the same work and its failures stop the loop below.
                            UnitDalService unitDalSrv = new UnitDalService() { Connect = ts.Connection, BR = this.BR };
                            unitDalSrv.UpdateOrAddUnitVisibilities(unit);


                        }
                    }

                    // A failure in the visibility upsert ends the batch in the same way as a
                    // failed update.
                    if (!BR.IsSuccess)
                        return;
                }

                // The batch is committed only when every unit went through without violations.
                if (BR.IsSuccess)
                    ts.Complete();
            }
        }


        /// <summary>
        /// Inserts or updates the current domain's visibility flags for one unit, through a session
        /// built on Connect and BR.
        /// </summary>
        public void UpdateOrAddUnitVisibilities(Common.List.Unit.Unit unit)
        {
            using (var ts = new DataAccessSession<SqlDataExceptionHandler<Common.List.Unit.Unit>>(this.Connect, BR))
            {
                // HOLDLOCK keeps the matched key range locked until the MERGE ends, so two
                // concurrent calls for the same unit and domain cannot both take the insert
                // branch.
                const string SqlText = @"MERGE INTO PV.UnitVisibility WITH (HOLDLOCK) AS UV
USING ( 
    VALUES (@Unitid, @DomainId, @IsHarvestUsed, @IsSupplyUsed, @IsEquipmentUsed, @IsPlotUsed)
) AS Temp (UnitId, DomainId, IsHarvestUsed, IsSupplyUsed, IsEquipmentUsed, IsPlotUsed) 
ON UV.UnitId = Temp.UnitId 
   AND UV.DomainId = Temp.DomainId
WHEN MATCHED THEN
   UPDATE SET UV.IsHarvestUsed = Temp.IsHarvestUsed
   , UV.IsSupplyUsed = @IsSupplyUsed
   , UV.IsEquipmentUsed = @IsEquipmentUsed
   , UV.IsPlotUsed = @IsPlotUsed
WHEN NOT MATCHED THEN
   INSERT (UnitId, DomainId, IsHarvestUsed, IsSupplyUsed, IsEquipmentUsed, IsPlotUsed)
   VALUES (Temp.UnitId, Temp.DomainId, Temp.IsHarvestUsed, Temp.IsSupplyUsed, Temp.IsEquipmentUsed, Temp.IsPlotUsed)
;";
                // Parameter values come directly from the unit; no defaulting of the flags happens
                // here.
                using (var sqlcmd = ts.CreateSqlCommand(SqlText))
                {
                    // ID
                    sqlcmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", unit.Id));

                    // DOMAIN
                    sqlcmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // ISHARVESTUSED
                    sqlcmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsHarvestUsed", unit.IsHarvestUsed));

                    // ISSUPPLYUSED
                    sqlcmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSupplyUsed", unit.IsSupplyUsed));

                    // ISEQUIPMENTUSED
                    sqlcmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsEquipmentUsed", unit.IsEquipmentUsed));

                    // ISPLOTUSED
                    sqlcmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPlotUsed", unit.IsPlotUsed));

                    sqlcmd.ExecuteNonQuery();
                }

                // Commits only when BR holds no failure; a failure from an earlier call that
                // shares the same BR also prevents the commit.
                if (BR.IsSuccess)
                    ts.Complete();
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
