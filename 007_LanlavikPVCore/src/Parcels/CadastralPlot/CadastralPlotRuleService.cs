/*
 * Applies business rules to cadastral plots when they are saved, and records each broken rule as a
 * violation in a BusinessResult instead of throwing. CheckCadastralPlots works through the plots
 * one at a time. For updates it checks whether the farm may change, then checks harvest years, and
 * for updates it also checks the surface against the worked areas of linked plots. Several checks
 * open their own Connect and query the PV tables filtered by domain id, and pass any SqlException
 * to a handler that turns it into violations. CheckLinkedData and the farm check both use one
 * lazily created sync rule service, which checks for deleted references and records
 * synchronization messages.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    using CadastralPlot = Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot;

    /// <summary>
    /// Cadastral plot rule service
    /// </summary>
    public class CadastralPlotRuleService
    {
        #region SyncCadastralPlotRuleService

        /// <summary>
        /// Starts as null and is created on first access through the property below. After that,
        /// every instance method of this service uses the same sync instance.
        /// </summary>
        private SyncCadastralPlotRuleService _syncCadastralPlotRuleService;
        /// <summary>
        /// Sync cadastralPlot rule service
        /// </summary>
        public SyncCadastralPlotRuleService SyncCadastralPlotRuleService
        {
            get
            {
                // Creates the instance on first read, so a service that never reaches a sync path
                // never builds one.
                if (_syncCadastralPlotRuleService == null)
                {
                    _syncCadastralPlotRuleService = new SyncCadastralPlotRuleService();
                }
                return _syncCadastralPlotRuleService;
            }
        }

        #endregion

        #region Check

        /// <summary>
        /// Method defining the rules applicable when saving objects of this type.<br />
        /// This method is automatically called by the <see cref="CadastralPlotCollectionService.Save"/> method. <b>You should not call it explicitly.</b>
        /// </summary>
        /// <param name="cadastralPlots">Cadastral plots</param>
        /// <param name="isAdding">Cadastral plots are added ?</param>
        /// <returns>Rules check result : successful or, in case of error, violated rule(s)</returns> 
        public BusinessResult CheckCadastralPlots(CadastralPlotCollection cadastralPlots, bool isAdding)
        {
            // Treats the geometry as unchanged. A surface violation then comes back as an error
            // attached to the Surface property, not as a general violation.
            return CheckCadastralPlots(cadastralPlots, isAdding, false);
        }

        /// <summary>
        /// Method defining the rules applicable when saving objects of this type.<br />
        /// This method is automatically called by the <see cref="CadastralPlotCollectionService.Save"/> method. <b>You should not call it explicitly.</b>
        /// </summary>
        /// <param name="cadastralPlots">Cadastral plots</param>
        /// <param name="isAdding">Cadastral plots are added ?</param>
        /// <param name="geometryModified">Indicate if the geometry of the cadastral plot is modified</param>
        /// <returns>Rules check result : successful or, in case of error, violated rule(s)</returns> 
        public BusinessResult CheckCadastralPlots(CadastralPlotCollection cadastralPlots, bool isAdding, bool geometryModified)
        {
            // Rejects a null collection before any database work. An empty collection simply
            // returns an empty, successful result.
            ParameterHelper.CheckNullParameter(cadastralPlots, nameof(cadastralPlots));

            var businessResult = new BusinessResult();

            // Each check merges into one shared result and nothing stops the loop early. A plot
            // that breaks several rules, or several plots each breaking a rule, add all their
            // violations to the same result.
            foreach (var cadastralPlot in cadastralPlots)
            {
                // The farm-change rule compares against the stored row, so it only applies when
                // the plot already exists, that is when not adding.
                if (isAdding is false)
                {
                    businessResult.Merge(CheckAllowedUpdateFarm(cadastralPlot));
                }

                // Harvest-year order is checked for both adds and updates. Compatibility with
                // linked plots is checked only for updates, as decided inside CheckHarvestYears.
                businessResult.Merge(CheckHarvestYears(cadastralPlot, isAdding));

                if (isAdding is false)
                {
                    // The surface check reads existing Plot_CadastralPlot links for this plot id,
                    // so it is skipped when adding.
                    businessResult.Merge(CheckSurface(cadastralPlot, geometryModified));
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Fails when some linked plot has a worked area larger than the cadastral plot's surface.
        /// The comparison is done in the reference unit, and the largest such worked area is
        /// reported back in the area unit.
        /// </summary>
        private static BusinessResult CheckSurface(CadastralPlot cadastralPlot, bool geometryModified)
        {
            ParameterHelper.CheckNullParameter(cadastralPlot, nameof(cadastralPlot));

            var businessResult = new BusinessResult();
            using (var connect = new Connect())
            {
                try
                {
                    connect.Open();
                    // Fetches the unit configured for the Area plot kind. If that lookup reports
                    // violations, the method returns them and runs no query.
                    var ha = CadastralPlotDalService.GetUnit(connect, PlotKindSurfaceUnitType.Area);
                    businessResult.Merge(ha);
                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }
                    var haUnit = ha.Value;

                    // Returns the worked areas of linked plots that are strictly greater than the
                    // surface, largest first. For example, a surface of 2 with linked worked areas
                    // of 1.5, 2.5 and 3.0 gives the rows 3.0 and 2.5.
                    string sql = @"SELECT PV.Plot_CadastralPlot.WorkedArea as WorkedArea
			                                    FROM PV.CadastralPlot
                                                INNER JOIN PV.Plot_CadastralPlot 
                                                    ON PV.Plot_CadastralPlot.CadastralPlotId = PV.CadastralPlot.Id
                                                        AND PV.Plot_CadastralPlot.DomainId = PV.CadastralPlot.DomainId
			                                    WHERE PV.CadastralPlot.Id = @Id
                                                AND @Surface < PV.Plot_CadastralPlot.WorkedArea
                                                AND PV.CadastralPlot.DomainId = @DomainId
                                                ORDER BY PV.Plot_CadastralPlot.WorkedArea DESC
                                        ;";
                    var command = connect.CreateSqlCommand(sql);
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", cadastralPlot.Id));
                    // The surface is stored in the area unit but compared in the reference unit,
                    // the same unit as WorkedArea in the query. Leaving out this conversion would
                    // compare values in different units.
                    command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Surface", UnitHelper.ConvertToReferenceUnit(haUnit, cadastralPlot.Surface)));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // ExecuteScalar returns only the first column of the first row, which is the
                    // largest worked area thanks to the descending order. When no linked plot
                    // exceeds the surface there is no row, the result is null, and the check
                    // passes.
                    object result = command.ExecuteScalar();
                    if (result is null)
                    {
                        return businessResult;
                    }

                    // Converts the worked area back to the area unit so the message shows it in
                    // the same unit as the surface.
                    var workedArea = UnitHelper.ConvertFromReferenceUnit(haUnit, (decimal)result)!.Value;
                    AddSurfaceTooSmallViolation(workedArea, cadastralPlot, geometryModified, connect, businessResult);
                }
                catch (SqlException ex)
                {
                    // Database errors are turned into violations on the result instead of being
                    // rethrown.
                    new SqlDataExceptionHandlerCadastralPlot().Analyze(ex, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Builds the "surface too small" message arguments from the surface and the largest worked
        /// area, each formatted with its unit symbol. It then adds the violation in one of two
        /// forms, depending on whether the geometry changed.
        /// </summary>
        private static void AddSurfaceTooSmallViolation(decimal workedArea, CadastralPlot cadastralPlot, bool geometryModified, Connect connect, BusinessResult businessResult)
        {
            var businessResultSettings = new BusinessResult();
            // Unit settings are loaded into a separate result. When that load does not succeed,
            // the method returns at once and adds nothing to businessResult, not even the failed
            // settings load.
            var unitSettings = UnitSettingsDalService.Load(connect, businessResultSettings);
            if (businessResultSettings.IsSuccess is false)
            {
                return;
            }
            businessResult.Merge(businessResultSettings);

            // Finds the unit id configured for the Area plot kind. First() throws if the settings
            // hold no such entry.
            var haUnitId = unitSettings.PlotKindSurfaceUnitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId == (int)PlotKindSurfaceUnitType.Area).Select(plotKindUnit => plotKindUnit.UnitId).First();
            var unitLoader = new LoadListService();
            var haLookupLookupFilter = new LookupUnitFilter { IdsToLoad = new HashSet<Guid> { haUnitId } };
            // Loads exactly that one unit to get its display symbol. Index 0 assumes the filter
            // returned at least one unit.
            var haUnit = unitLoader.LoadUnits(haLookupLookupFilter, out businessResultSettings)[0];
            businessResult.Merge(businessResultSettings);
            // The same number format and current culture are used for both values, so they show
            // the same precision. For example, a format of "0.00" turns 2 into "2.00" followed by
            // the unit symbol.
            var surfaceFormat = ParcelRule.SurfaceFormat(unitSettings, PlotKindSurfaceUnitType.Area);
            var surfaceWithUnit = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:" + surfaceFormat + "}", cadastralPlot.Surface) + " " + haUnit.Symbol;
            var workedAreaWithUnit = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:" + surfaceFormat + "}", workedArea) + " " + haUnit.Symbol;
            string[] formatArgs = { surfaceWithUnit, workedAreaWithUnit };

            // Without a geometry change, the error is attached to the Surface property through the
            // expression.
            if (geometryModified is false)
            {
                businessResult.AddError(() => cadastralPlot.Surface, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.CadastralPlot.Message.CadastralPlotSurfaceTooSmall", formatArgs);
            }
            else
            {
                // When the geometry changed, the violation is added with the Empty error kind and
                // no property reference, using the same message and arguments.
                businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.CadastralPlot.Message.CadastralPlotSurfaceTooSmall", formatArgs);
            }
        }

        /// <summary>
        /// Combines the two harvest-year rules. Order is always checked, while compatibility with
        /// linked plots needs existing links and so runs only for updates.
        /// </summary>
        private static BusinessResult CheckHarvestYears(CadastralPlot cadastralPlot, bool isAdding)
        {
            ParameterHelper.CheckNullParameter(cadastralPlot, nameof(cadastralPlot));

            var businessResult = new BusinessResult();

            // Order is checked first. Its violations stay in the result even if the compatibility
            // check also fails.
            businessResult.Merge(CheckHarvestYearOrder(cadastralPlot));

            if (isAdding is false)
            {
                businessResult.Merge(CheckHarvestYearPlotCompatibility(cadastralPlot));   
            }

            return businessResult;
        }

        /// <summary>
        /// Check the harvest years order
        /// </summary>
        /// <param name="cadastralPlot">Cadastral plot to check harvest years</param>
        /// <param name="cadastralPlotIdForBR">Cadastral plot id</param>
        /// <returns>Result of the business check</returns>
        public static BusinessResult CheckHarvestYearOrder(CadastralPlot cadastralPlot, Guid? cadastralPlotIdForBR = null)
        {
            // Compares the YearId values of the starting and ending harvest years. An equal start
            // and end is allowed.
            BusinessResult businessResult = new BusinessResult();

            // If either bound is null or empty, there is no interval to check and the result stays
            // successful.
            if (GuidHelper.IsNullOrEmpty(cadastralPlot.StartingHarvestYearId) || GuidHelper.IsNullOrEmpty(cadastralPlot.EndingHarvestYearId))
            {
                return businessResult;
            }

            // Both harvest years are fetched by id, and .Value is read directly from each result.
            HarvestYear harvestYearEnd = HarvestYearDalService.GetHarvestYear(cadastralPlot.EndingHarvestYearId.Value).Value;
            HarvestYear harvestYearStart = HarvestYearDalService.GetHarvestYear(cadastralPlot.StartingHarvestYearId.Value).Value;
            // For example, a start YearId of 7 and an end YearId of 5 make this false, which leads
            // to the order error below.
            bool harvestYearsOrderCorrect = harvestYearStart.YearId <= harvestYearEnd.YearId;

            if (harvestYearsOrderCorrect is false)
            {
                // By default the error is keyed to the plot being checked. When
                // cadastralPlotIdForBR is given, it is keyed instead to a new CadastralPlot that
                // holds only that id and the ending harvest year id.
                CadastralPlot cadastralPlotForBR = cadastralPlot;
                if (cadastralPlotIdForBR != null)
                {
                    cadastralPlotForBR = new CadastralPlot()
                                         {
                                             Id = cadastralPlotIdForBR.Value,
                                             EndingHarvestYearId = cadastralPlot.EndingHarvestYearId
                                         };
                }

                businessResult.AddError(() => cadastralPlotForBR.EndingHarvestYearId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.CadastralPlot.Message.CadastralPlotHarvestYearOrder");
            }

            return businessResult;
        }

        /// <summary>
        /// Check the harvest years compatibility with the linked plots
        /// </summary>
        /// <param name="cadastralPlot">Cadastral plot to check harvest years</param>
        /// <param name="cadastralPlotIdForBR">Cadastral plot id</param>
        /// <returns>Result of the business check</returns>
        public static BusinessResult CheckHarvestYearPlotCompatibility(CadastralPlot cadastralPlot, Guid? cadastralPlotIdForBR = null)
        {
            ParameterHelper.CheckNullParameter(cadastralPlot, nameof(cadastralPlot));

            var businessResult = new BusinessResult();

            // The starting and ending checks run one after the other on the same result, so both
            // bounds can report a violation at once.
            CheckStartingHarvestYearPlotCompatibility(cadastralPlot, cadastralPlotIdForBR, businessResult);

            // Checks the ending bound against the latest harvest year among the linked plots.
            CheckEndingHarvestYearPlotCompatibility(cadastralPlot, cadastralPlotIdForBR, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Check the cadastral plots used
        /// </summary>
        /// <param name="cadastralPlotIds">Cadastral plots</param>
        /// <param name="connect">Connection to the database</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Cadastral plots not used</returns>
        public static List<Guid> CheckCadastralPlotUsed(List<Guid> cadastralPlotIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(cadastralPlotIds, nameof(cadastralPlotIds));

            // Starts from a copy of the input and removes each id found in use. The caller's list
            // is never changed.
            var cadastralPlotNotUsed = cadastralPlotIds.ToList();

            // Uses a transaction scope chosen from the caller's connection, and a local connection
            // that is either the caller's or a new one, as decided by DalHelper.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    string sql = @"SELECT DISTINCT PV.Plot_CadastralPlot.CadastralPlotId as CadastralPlotId
			                                    FROM PV.Plot_CadastralPlot
			                                    WHERE PV.Plot_CadastralPlot.CadastralPlotId IN (@CadastralPlotIds)
                                                AND PV.Plot_CadastralPlot.DomainId = @DomainId";
                    // Expands the id array into the IN clause placeholder before the command is
                    // created.
                    sql = SqlQueryService.CreateGuidArrayParameter(sql, "@CadastralPlotIds", cadastralPlotIds.ToArray());
                    var command = connectLocal.CreateSqlCommand(sql);
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var cadastralPlotUsed = new CadastralPlot
                            {
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "CadastralPlotId")
                            };
                            // Each used plot gets a UsingError violation, keyed by a CadastralPlot
                            // entity that carries only its id.
                            businessResult.EntitiesRef[cadastralPlotUsed].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);

                            // DISTINCT in the query returns each used id once, so Remove drops
                            // only the first matching entry. If the input lists a used id twice,
                            // one copy stays in the returned list.
                            cadastralPlotNotUsed.Remove(cadastralPlotUsed.Id);
                        }
                    }

                    // The transaction is completed only when the result holds no violation other
                    // than UsingError. Violations already in the caller's result count too.
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerCadastralPlot().Analyze(ex, businessResult);
                }
                finally
                {
                    // Disposes the local connection only when DalHelper created it for this call,
                    // and leaves a caller-supplied connection open.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // The ids with no Plot_CadastralPlot link in the current domain. This is the whole
            // input when none of them are in use.
            return cadastralPlotNotUsed;
        }

        /// <summary>
        /// Fails when some linked plot belongs to a harvest year earlier than the cadastral plot's
        /// starting harvest year.
        /// </summary>
        private static void CheckStartingHarvestYearPlotCompatibility(CadastralPlot cadastralPlot, Guid? cadastralPlotIdForBR, BusinessResult businessResult)
        {
            // With no starting year there is no lower bound, so every linked plot is compatible.
            if (GuidHelper.IsNullOrEmpty(cadastralPlot.StartingHarvestYearId))
            {
                return;
            }

            // If the harvest year is not found, the check is skipped without a violation.
            var harvestYear = HarvestYearDalService.GetHarvestYear(cadastralPlot.StartingHarvestYearId.Value).Value;
            if (harvestYear != null)
            {
                // Despite its name, this holds the smallest linked harvest YearId, or null when
                // the plot has no links.
                var startingLinkedPlotId = GetStartingYearLinkedPlot(cadastralPlot);
                // For example, a start YearId of 5 with linked plots in years 4 and 6 gives 4 < 5,
                // which is a violation. With no links the value is null and nothing is added.
                if (startingLinkedPlotId.HasValue && startingLinkedPlotId < harvestYear.YearId)
                {
                    CadastralPlot cadastralPlotForBR = cadastralPlot;
                    if (cadastralPlotIdForBR != null)
                    {
                        cadastralPlotForBR = new CadastralPlot()
                                             {
                                                 Id = cadastralPlotIdForBR.Value,
                                                 StartingHarvestYearId = cadastralPlot.StartingHarvestYearId
                                             };
                    }

                    businessResult.AddError(() => cadastralPlotForBR.StartingHarvestYearId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.CadastralPlot.Message.CadastralPlotHarvestYearInvalid", cadastralPlot.Locality);
                }
            }
        }

        /// <summary>
        /// The mirror of the starting check. It fails when a linked plot's harvest year is later
        /// than the ending harvest year.
        /// </summary>
        private static void CheckEndingHarvestYearPlotCompatibility(CadastralPlot cadastralPlot, Guid? cadastralPlotIdForBR, BusinessResult businessResult)
        {
            if (GuidHelper.IsNullOrEmpty(cadastralPlot.EndingHarvestYearId))
            {
                return;
            }

            var harvestYear = HarvestYearDalService.GetHarvestYear(cadastralPlot.EndingHarvestYearId.Value).Value;
            if (harvestYear != null)
            {
                int? endingLinkedPlotId = GetEndingYearLinkedPlot(cadastralPlot);
                // For example, an end YearId of 6 with linked years 4 and 8 gives 8 > 6, which is
                // a violation.
                if (endingLinkedPlotId.HasValue && endingLinkedPlotId > harvestYear.YearId)
                {
                    CadastralPlot cadastralPlotForBR = cadastralPlot;
                    if (cadastralPlotIdForBR != null)
                    {
                        cadastralPlotForBR = new CadastralPlot()
                                             {
                                                 Id = cadastralPlotIdForBR.Value,
                                                 EndingHarvestYearId = cadastralPlot.EndingHarvestYearId
                                             };
                    }

                    businessResult.AddError(() => cadastralPlotForBR.EndingHarvestYearId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.CadastralPlot.Message.CadastralPlotHarvestYearInvalid", cadastralPlot.Locality);
                }
            }
        }

        /// <summary>
        /// Returns the smallest YearId among the harvest years of the plots linked to this
        /// cadastral plot, or null when there are none.
        /// </summary>
        private static int? GetStartingYearLinkedPlot(CadastralPlot cadastralPlot)
        {
            ParameterHelper.CheckNullParameter(cadastralPlot, nameof(cadastralPlot));

            using (var connect = new Connect())
            {
                connect.Open();
                // The joins match on DomainId at each step, so links from other domains are never
                // counted. The ascending order puts the earliest year first.
                string sql = @"
SELECT TOP 1 PV.HarvestYear.YearId
FROM PV.HarvestYear
    INNER JOIN PV.Plot ON PV.HarvestYear.Id = PV.Plot.HarvestYearId AND PV.HarvestYear.DomainId = PV.Plot.DomainId
        INNER JOIN PV.Plot_CadastralPlot ON PV.Plot.Id = PV.Plot_CadastralPlot.PlotId AND PV.Plot.DomainId = PV.Plot_CadastralPlot.DomainId
            INNER JOIN PV.CadastralPlot ON PV.CadastralPlot.Id = PV.Plot_CadastralPlot.CadastralPlotId AND PV.CadastralPlot.DomainId = PV.Plot_CadastralPlot.DomainId
WHERE PV.CadastralPlot.Id = @CadastralPlotId AND PV.CadastralPlot.DomainId = @DomainId
ORDER BY PV.HarvestYear.YearId ASC
";

                var command = connect.CreateSqlCommand(sql);
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CadastralPlotId", cadastralPlot.Id));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // ExecuteScalar returns null when there is no row, and the cast turns that into a
                // null int?.
                return (int?)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Same as the starting lookup, except that the descending order returns the largest linked
        /// YearId.
        /// </summary>
        private static int? GetEndingYearLinkedPlot(CadastralPlot cadastralPlot)
        {
            ParameterHelper.CheckNullParameter(cadastralPlot, nameof(cadastralPlot));

            using (var connect = new Connect())
            {
                connect.Open();
                // Identical joins to the starting query. Only the ORDER BY direction differs.
                string sql = @"
SELECT TOP 1 PV.HarvestYear.YearId
FROM PV.HarvestYear 
	INNER JOIN PV.Plot ON PV.HarvestYear.Id = PV.Plot.HarvestYearId AND PV.HarvestYear.DomainId = PV.Plot.DomainId
		INNER JOIN PV.Plot_CadastralPlot ON PV.Plot.Id = PV.Plot_CadastralPlot.PlotId AND PV.Plot.DomainId = PV.Plot_CadastralPlot.DomainId
			INNER JOIN PV.CadastralPlot ON PV.CadastralPlot.Id = PV.Plot_CadastralPlot.CadastralPlotId AND PV.CadastralPlot.DomainId = PV.Plot_CadastralPlot.DomainId
WHERE PV.CadastralPlot.Id = @CadastralPlotId AND PV.CadastralPlot.DomainId = @DomainId
ORDER BY PV.HarvestYear.YearId DESC
";

                var command = connect.CreateSqlCommand(sql);
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CadastralPlotId", cadastralPlot.Id));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                return (int?)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Reports whether at least one plot is linked to this cadastral plot in the current
        /// domain. It opens its own connection.
        /// </summary>
        private static bool IsCadastralPlotLinked(CadastralPlot cadastralPlot)
        {
            ParameterHelper.CheckNullParameter(cadastralPlot, nameof(cadastralPlot));

            using (var connect = new Connect())
            {
                connect.Open();
                // The IF EXISTS form always returns one integer row, 1 or 0, so the cast below
                // never receives null.
                string sql = @"IF EXISTS (SELECT PV.Plot_CadastralPlot.PlotId
			                                    FROM PV.Plot_CadastralPlot
			                                    WHERE PV.Plot_CadastralPlot.CadastralPlotId = @Id
                                                AND PV.Plot_CadastralPlot.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";
                var command = connect.CreateSqlCommand(sql);
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", cadastralPlot.Id));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                var result = command.ExecuteScalar();

                // Any non-zero value means linked.
                return ((int)result) != 0;
            }
        }

        /// <summary>
        /// A plot that has no links may change farm freely. A linked plot may only move to a farm
        /// in the same farm group as the farm stored in the database.
        /// </summary>
        private BusinessResult CheckAllowedUpdateFarm(CadastralPlot cadastralPlot)
        {
            ParameterHelper.CheckNullParameter(cadastralPlot, nameof(cadastralPlot));

            var businessResult = new BusinessResult();
            using (var connect = new Connect())
            {
                try
                {
                    // Runs before connect.Open() and uses its own connection. An unlinked plot
                    // returns a successful result without opening this one.
                    if (IsCadastralPlotLinked(cadastralPlot) is false)
                    {
                        return businessResult;
                    }

                    connect.Open();
                    // Reads the farm group of the new FarmId on the object being saved. Any
                    // problems are recorded on businessResult.
                    var farmGroupId = FarmDalService.GetFarmGroupId(cadastralPlot.FarmId, connect, businessResult);

                    // Returns 1 when the stored plot's current farm belongs to that farm group,
                    // and 0 otherwise.
                    string sql = @"IF EXISTS (SELECT PV.CadastralPlot.Id
			                                    FROM PV.CadastralPlot 
                                                INNER JOIN PV.Farm
                                                    ON PV.Farm.FarmId = PV.CadastralPlot.FarmId
			                                    WHERE PV.CadastralPlot.Id = @Id
                                                AND PV.Farm.FarmGroupId = @FarmGroupId
                                                AND PV.CadastralPlot.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";
                    var command = connect.CreateSqlCommand(sql);
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", cadastralPlot.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    var result = command.ExecuteScalar();

                    // A result of 0 means the new farm is outside the stored farm's group, so the
                    // change is refused.
                    if (((int)result) == 0)
                    {
                        // During synchronization the refusal is recorded as a sync message through
                        // the shared sync service, instead of as an error on FarmId.
                        if (SyncCadastralPlotRuleService.IsSynchronizing)
                        {
                            SyncCadastralPlotRuleService.AddBusinessSyncMessage(cadastralPlot,
                                new SyncCadastralPlotMessageParameters()
                                {
                                    MessageId = "Core.Parcels.CadastralPlot.Message.UsedCadastralPlotSyncMessage",
                                    ErrorKind = BusinessErrorKindsPV.Sync.CadastralPlotRef.UsedFarmGroupCadastralPlot
                                },
                                connect,
                                businessResult
                                );
                        }
                        else
                        {
                            // Outside synchronization the error is attached to the FarmId
                            // property.
                            businessResult.AddError(() => cadastralPlot.FarmId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.CadastralPlot.Message.CadastralPlotUsedCantUpdateFarm");
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerCadastralPlot().Analyze(ex, businessResult);
                }
            }

            return businessResult;
        }

        #endregion

        #region CheckLinkedData

        /// <summary>
        /// Check linked data
        /// </summary>
        /// <param name="cadastralPlots">Cadastral plots</param>
        /// <returns>Business result</returns>
        public BusinessResult CheckLinkedData(CadastralPlotCollection cadastralPlots)
        {
            // A null collection is rejected. An empty one skips every check and returns an empty
            // result.
            ParameterHelper.CheckNullParameter(cadastralPlots, nameof(cadastralPlots));

            var businessResult = new BusinessResult();

            // Each reference below is checked only for plots where it is set. The sync service is
            // given the table and key column that should still hold the referenced id.
            if(cadastralPlots.Any())
            {
                // Farm
                var cadastralPlotFarmIdNotEmpty = new CadastralPlotCollection(cadastralPlots.Where(item => GuidHelper.IsNullOrEmpty(item.FarmId) is false));
                // Farm references are looked up in PV.Farm by FarmId. Missing farms are reported
                // with the FarmDeleted kind.
                SyncCadastralPlotRuleService.CheckExistingData(cadastralPlotFarmIdNotEmpty, item => item.FarmId, 
                    new SyncCadastralPlotMessageParameters()
                    {
                        MessageId = "Core.Parcels.CadastralPlot.Message.DeletedCadastralPlotFarmSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted
                    }, 
                    "PV.Farm", "FarmId", businessResult);

                // StartingHarvestYear
                var cadastralPlotStartHarvestYearIdNotEmpty = new CadastralPlotCollection(cadastralPlots.Where(item => GuidHelper.IsNullOrEmpty(item.StartingHarvestYearId) is false));
                SyncCadastralPlotRuleService.CheckExistingData(cadastralPlotStartHarvestYearIdNotEmpty, item => item.StartingHarvestYearId, 
                    new SyncCadastralPlotMessageParameters()
                    {
                        MessageId = "Core.Parcels.CadastralPlot.Message.DeletedCadastralPlotStartingHarvestYearSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    }, 
                    "PV.HarvestYear", "Id", businessResult);

                // EndingHarvestYear
                var cadastralPlotEndHarvestYearIdNotEmpty = new CadastralPlotCollection(cadastralPlots.Where(item => GuidHelper.IsNullOrEmpty(item.EndingHarvestYearId) is false));
                SyncCadastralPlotRuleService.CheckExistingData(cadastralPlotEndHarvestYearIdNotEmpty, item => item.EndingHarvestYearId, 
                    new SyncCadastralPlotMessageParameters()
                    {
                        MessageId = "Core.Parcels.CadastralPlot.Message.DeletedCadastralPlotEndingHarvestYearSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    }, 
                    "PV.HarvestYear", "Id", businessResult);

                // Owner
                var cadastralPlotOwnerIdNotEmpty = new CadastralPlotCollection(cadastralPlots.Where(item => GuidHelper.IsNullOrEmpty(item.OwnerId) is false));
                // OwnerId is nullable. The filter above keeps only plots where it is set, so
                // .Value is safe to read here.
                SyncCadastralPlotRuleService.CheckExistingData(cadastralPlotOwnerIdNotEmpty, item => item.OwnerId.Value,
                    new SyncCadastralPlotMessageParameters()
                    {
                        MessageId = "Core.Parcels.CadastralPlot.Message.DeletedCadastralPlotOwnerSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    },
                    "PV.Third", "Id", businessResult);

                // City
                var cadastralPlotCityIdNotEmpty = new CadastralPlotCollection(cadastralPlots.Where(item => string.IsNullOrEmpty(item.CityId) is false));
                // CityId is a string. new Guid throws a FormatException for any non-empty value
                // that is not in GUID format.
                SyncCadastralPlotRuleService.CheckExistingData(cadastralPlotCityIdNotEmpty, item => new Guid(item.CityId),
                    new SyncCadastralPlotMessageParameters()
                    {
                        MessageId = "Core.Parcels.CadastralPlot.Message.DeletedCadastralPlotCitySyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    },
                    "PV.City", "Id", businessResult);
            }

            // Holds the results of all five reference checks merged together.
            return businessResult;
        }

        #endregion
    }
}
