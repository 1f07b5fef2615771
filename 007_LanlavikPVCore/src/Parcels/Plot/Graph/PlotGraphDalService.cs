/*
 * Loads the data behind a plot's graphs: ferti intakes for the N, P and K elements, a cost
 * breakdown, per-area profitability and a home summary. Each public method builds one
 * BusinessResult and hands it to the data access session or merges the economic engine's results
 * into it, so messages and violations collect in one place. The SQL methods open a session, run
 * one command, copy rows into the result and complete the session only when the result has no
 * violations. Cost and profitability figures come from VelreTo calculations driven by user-level
 * economic settings, not from SQL in this class.
 */
#pragma warning disable

using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot.Graph;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Margin;
using Lanlavik.PV.Common.Settings;
using System.Globalization;
using Lanlavik.PV.Common.List.Operation;
using System.Linq.Expressions;
using System.Text;


namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
	/// <summary>
    /// A class for PV Plot Graph Service management in DataBase accesses
    /// </summary>
    public static class PlotGraphDalService
    {
        #region private classes

        /// <summary>
        /// Class for economic item informations : economic kind and label
        /// </summary>
        private class EconomicItemInfo
        {
            /// <summary>
            /// Economic kind
            /// </summary>
            public CalculatedEconomicKind EconomicKind { get; set; }

            /// <summary>
            /// Label
            /// </summary>
            public string Label { get; set; }

            /// <summary>
            /// Constructor
            /// </summary>
            public EconomicItemInfo(CalculatedEconomicKind kind, string labelId)
            {
                // Pairs a calculated kind with its display label; the label is looked up once,
                // when the item is built, and CostKinds builds new items on every call, so each
                // load looks the labels up again.
                this.EconomicKind = kind;
                this.Label = Lanlavik.ApplicationResources.Instance.GetString(labelId);
            }
        }
        #endregion private classes

        #region Load ferti data

        /// <summary>
        /// Load ferti data
        /// </summary>
        public static BusinessResult<PlotGraphFertiItemCollection> LoadFerti(Guid plotId, bool fertiRight)
        {
            BusinessResult<PlotGraphFertiItemCollection> result = new BusinessResult<PlotGraphFertiItemCollection>();
            // Value starts as an empty collection, so a plot with no rows yields an empty
            // collection rather than null; both loaders add to this same collection.
            result.Value = new PlotGraphFertiItemCollection();
            // Retrieve Ferti result
            if (fertiRight)
            {
                // With fertiRight set, ferti-plot results are tried first because they carry a
                // planned dose; the plain plot results are used only when that query returned no
                // rows.
                if (!TryLoadFertiFertiPlot(plotId, result))
                {
                    // The first attempt added nothing, so the fallback fills a still-empty
                    // collection and no element appears twice.
                    TryLoadFerti(plotId, result);
                }
            }
            else
            {
                TryLoadFerti(plotId, result);
            }
            return result;
        }

        private static void TryLoadFerti(Guid plotId, BusinessResult<PlotGraphFertiItemCollection> res)
        {
            // The CROSS JOIN with the one plot matching @PlotId and the domain gives one row per
            // requested element whenever the plot exists, and the LEFT JOIN keeps that row when no
            // closed PlotResult matches. The ISNULL sum makes Intake 0 in that case, never null;
            // for example organic 30 and mineral null gives 30.
            string sql = @"
SELECT 
    FE.Id AS FertiElementId,
    ISNULL(PR.OrganicIntakeDose, 0) + ISNULL(PR.MineralIntakeDose, 0) AS Intake
FROM PV_System.FertiElement FE
CROSS JOIN PV.Plot P
LEFT OUTER JOIN PV.PlotResult PR ON (PR.PlotId = P.Id AND PR.FertiElementId = FE.Id AND PR.DomainId = P.DomainId AND PR.ActionStatusId = @ActionStatusId)
WHERE FE.Id IN (SELECT Id FROM @FertiElementIds)
AND P.DomainId = @DomainId
AND P.Id=@PlotId";
            // Initialize data access session
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(res))
            {
                // Create data access command
                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (Int32)Lanlavik.PV.Common.ActionStatus.Closed));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The table parameter holds the N, P and K element ids, each parsed from its
                    // enum data value with the invariant culture so that parsing does not depend
                    // on the server's locale.
                    command.Parameters.Add(SqlQueryService.CreateTableParameter<Int32>("@FertiElementIds", new List<Int32> { Int32.Parse(Lanlavik.Data.EnumHelper.GetDataValue(FertiElements.N), System.Globalization.CultureInfo.InvariantCulture), Int32.Parse(Lanlavik.Data.EnumHelper.GetDataValue(FertiElements.P), System.Globalization.CultureInfo.InvariantCulture), Int32.Parse(Lanlavik.Data.EnumHelper.GetDataValue(FertiElements.K), System.Globalization.CultureInfo.InvariantCulture) }));
                    // Execute SQL and parse data
                    using (DataAccessReaderResult dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            PlotGraphFertiItem elem = new PlotGraphFertiItem();
                            elem.FertiElementId = dr.GetValue<int>("FertiElementId");
                            elem.RealizedValue = dr.GetNullableValue<decimal>("Intake");
                            // This path has no planned dose to read, so the estimate is set equal
                            // to the realized intake.
                            elem.EstimatedValue = elem.RealizedValue;
                            res.Value.Add(elem);
                        }
                    }
                }
                if (!res.HasViolations())
                {
                    // Completion happens only when neither the session's exception handler nor the
                    // reading left a violation in the result; otherwise the session is disposed
                    // without being completed.
                    session.Complete();
                }
            }
        }

        private static bool TryLoadFertiFertiPlot(Guid plotId, BusinessResult<PlotGraphFertiItemCollection> res)
        {
            // Inner joins keep only elements that have a FertiPlotResult on a FertiPlot of this
            // plot, so a plot without ferti-plot data returns no rows and triggers the fallback in
            // LoadFerti. DoseBeforeIntake supplies the estimate, while the realized intake still
            // comes from closed PlotResult rows and is 0 when none match.
            string sql = @"
SELECT 
    FE.Id AS FertiElementId,
    FPR.DoseBeforeIntake,
    ISNULL(PR.OrganicIntakeDose, 0) + ISNULL(PR.MineralIntakeDose, 0) AS Intake
FROM PV_System.FertiElement FE
INNER JOIN PV.FertiPlotResult FPR ON FPR.FertiElementId = FE.Id
INNER JOIN PV.FertiPlot FP ON (FP.Id = FPR.FertiPlotId AND FP.DomainId = FPR.DomainId)
LEFT OUTER JOIN PV.PlotResult PR ON (PR.PlotId = FP.PlotId AND PR.FertiElementId = FPR.FertiElementId AND PR.DomainId = FP.DomainId AND PR.ActionStatusId = @ActionStatusId)
WHERE FE.Id IN (SELECT Id FROM @FertiElementIds)
AND FPR.DomainId = @DomainId
AND FP.PlotId = @PlotId
";
            // Initialize data access session
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(res))
            {
                // Create data access command
                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (Int32)Lanlavik.PV.Common.ActionStatus.Closed));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateTableParameter<Int32>("@FertiElementIds", new List<Int32> { Int32.Parse(Lanlavik.Data.EnumHelper.GetDataValue(FertiElements.N), System.Globalization.CultureInfo.InvariantCulture), Int32.Parse(Lanlavik.Data.EnumHelper.GetDataValue(FertiElements.P), System.Globalization.CultureInfo.InvariantCulture), Int32.Parse(Lanlavik.Data.EnumHelper.GetDataValue(FertiElements.K), System.Globalization.CultureInfo.InvariantCulture) }));
                    // Execute SQL and parse data
                    using (DataAccessReaderResult dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            PlotGraphFertiItem elem = new PlotGraphFertiItem();
                            elem.FertiElementId = dr.GetValue<int>("FertiElementId");
                            elem.RealizedValue = dr.GetNullableValue<decimal>("Intake");
                            // Unlike TryLoadFerti, the estimate here is the recorded dose before
                            // intake, so the two values can differ.
                            elem.EstimatedValue = dr.GetNullableValue<decimal>("DoseBeforeIntake");
                            res.Value.Add(elem);
                        }
                    }
                }
                if (!res.HasViolations())
                {
                    session.Complete();
                }
            }
            // Counting the shared collection works as a "rows found" test because LoadFerti always
            // passes it in empty.
            return res.Value.Count > 0;
        }
        #endregion Load ferti data

        #region Load costs data

        /// <summary>
        /// Returns the relevant CalculatedEconomicKind with their labels
        /// </summary>
        private static List<EconomicItemInfo> CostKinds()
        {
            // The nine kinds and their order set the order of items in the cost collection; a kind
            // with no computed value is skipped, not added as zero.
            return new List<EconomicItemInfo>()
            {
                new EconomicItemInfo(CalculatedEconomicKind.SeedPlantCost, "ReferenceResources.PV.EconomicItem.SeedPlantName"),
                new EconomicItemInfo(CalculatedEconomicKind.ChemicalFertilizerCost, "ReferenceResources.PV.EconomicItem.FertilizerName"),
                new EconomicItemInfo(CalculatedEconomicKind.ChemicalPhytoCost, "ReferenceResources.PV.EconomicItem.PhytoName"),
                new EconomicItemInfo(CalculatedEconomicKind.OtherSuppliesCost, "ReferenceResources.PV.EconomicItem.OtherSupplyName"),
                new EconomicItemInfo(CalculatedEconomicKind.OtherCosts, "ReferenceResources.PV.EconomicItem.OtherCostName"),
                new EconomicItemInfo(CalculatedEconomicKind.Operation, "ReferenceResources.PV.EconomicItem.OperationName"),
                new EconomicItemInfo(CalculatedEconomicKind.FuelLubricant, "ReferenceResources.PV.EconomicItem.FuelLubricant"),
                new EconomicItemInfo(CalculatedEconomicKind.FarmLabor, "ReferenceResources.PV.EconomicItem.FarmLaborCost"),
                new EconomicItemInfo(CalculatedEconomicKind.Equipment, "ReferenceResources.PV.EconomicItem.EquipmentCost")
            };
        }

        /// <summary>
        /// Load EconomicParams and merge it with the br
        /// </summary>
        private static EconomicParams GetEconomicParams(BusinessResult br)
        {
            BusinessResult merges;
            // Settings are loaded at user level; any messages from that load are merged into the
            // caller's result instead of being thrown away.
            EconomicUserSettings settings = (EconomicUserSettings)new EconomicUserSettingsDalService().LoadSettings(PVContextLevel.User, out merges);
            br.Merge(merges);
            return new EconomicParams(settings);
        }

        /// <summary>
        /// Load costs data
        /// </summary>
        public static BusinessResult<PlotGraphCostItemCollection> LoadCosts(Guid supportId)
        {
            BusinessResult<PlotGraphCostItemCollection> result = new BusinessResult<PlotGraphCostItemCollection>();
            result.Value = new PlotGraphCostItemCollection();
            // Settings are loaded before any calculation because both calls below depend on them
            // or on their merged messages landing in the same result.
            EconomicParams settings = GetEconomicParams(result);

            // Supply prices for this single support are computed before the economic values, and
            // only their messages are kept, through the merge.
            result.Merge(VelreTo.ComputeSupplyPrices(new List<Guid>() { supportId }));
            BusinessResult<EconomicItemValues> calculationResult = VelreTo.ComputeEconomicValues(settings, new List<Guid>() { supportId });

            result.Merge(calculationResult);

            foreach (EconomicItemInfo ckind in CostKinds())
            {
                // Values are looked up per kind for this support; a null means the calculation
                // produced nothing for that kind.
                EconomicItemValue eiv = calculationResult.Value.GetEconomicItem(ckind.EconomicKind, supportId);
                if (eiv != null)
                {
                    PlotGraphCostItem eltCost = BuildPlotGraphCostItem(ckind.Label, eiv);
                    result.Value.Add(eltCost);
                }
            }

            return result;
        }

        private static PlotGraphCostItem BuildPlotGraphCostItem(string label, EconomicItemValue economicItemValue)
        {
            PlotGraphCostItem elt = new PlotGraphCostItem();
            // The id comes from the economic item that the calculation attached to the value, not
            // from the kind.
            elt.EconomicItemId = economicItemValue.EconomicItem.Id;
            elt.Label = label;
            elt.Value = economicItemValue.Value;
            return elt;
        }

        #endregion Load costs data

        #region Load profitability data

        /// <summary>
        /// Load profitability data
        /// </summary>
        public static BusinessResult<PlotGraphProfitabilityItem> LoadProfitability(Guid supportId, decimal area)
        {
            // Value is set to a placeholder so it is never null, then replaced by the filled item
            // once the lookups are done.
            BusinessResult<PlotGraphProfitabilityItem> result = new BusinessResult<PlotGraphProfitabilityItem>() { Value = new PlotGraphProfitabilityItem() };
            EconomicParams settings = GetEconomicParams(result);
            BusinessResult<EconomicItemValues> calculationResult = VelreTo.ComputeEconomicValues(settings, new List<Guid>() { supportId });
            result.Merge(calculationResult);

            PlotGraphProfitabilityItem item = new PlotGraphProfitabilityItem();
            // One variable is reused for the three lookups; each is tested for null on its own,
            // and a missing kind leaves its field at its default.
            EconomicItemValue eiv = null;

            EconomicItemValues values = calculationResult.Value;

            eiv = values.GetEconomicItem(CalculatedEconomicKind.GrossProduction, supportId);
            if (eiv != null)
            {
                // Totals are turned into per-area figures, e.g. a GrossProduction of 12000 on an
                // area of 8 gives 1500; decimal division by zero throws DivideByZeroException, so
                // area must be non-zero whenever a value is found.
                item.GrossCredit = eiv.Value / area;
            }

            eiv = values.GetEconomicItem(CalculatedEconomicKind.OtherCost, supportId);
            if (eiv != null)
            {
                // Same per-area scaling as above, applied to the OtherCost total.
                item.ProportionnalCost = eiv.Value / area;
            }

            eiv = values.GetEconomicItem(CalculatedEconomicKind.WorkCost, supportId);
            if (eiv != null)
            {
                // Same per-area scaling, applied to the WorkCost total.
                item.WorkCost = eiv.Value / area;
            }

            result.Value = item;

            return result;
        }
        #endregion Load profitability data

        #region Load home data

        /// <summary>
        /// Load home data
        /// </summary>
        public static BusinessResult<Lanlavik.PV.Common.Parcels.Plot.Graph.PlotGraphHomeItem> LoadHome(Guid supportId, decimal area, string unitSurfaceSymbol)
        {
            BusinessResult<Lanlavik.PV.Common.Parcels.Plot.Graph.PlotGraphHomeItem> result = new BusinessResult<PlotGraphHomeItem>();
            // Value stays null until the reader has been opened and all result sets read.
            result.Value = null;

            // When the plot's realized yield is locked, the realized yield in its realized-yield
            // unit is returned with IsRealizedYield 1; otherwise the objective yield in the yield
            // unit, with 0. Dividing by the unit's Conversion expresses the value in that unit,
            // e.g. 8000 with a Conversion of 1000 gives 8, and the symbol falls back to the unit's
            // own Symbol when no resource text exists.
            string sqlHarvest =
    @"IF (SELECT p.IsRealizedYieldLocked FROM pv.plot p WHERE p.SupportId = @SupportId) > 0
	                                SELECT CAST((p.RealizedYield/u.Conversion) AS DECIMAL(29, 10)) AS Value, IsNULL(rs.Text, u.Symbol) as Symbol, 1 as IsRealizedYield, p.IsHarvestingDateLocked as IsHarvestingDateLocked FROM pv.plot p 
	                                    INNER JOIN pv.unit u on u.Id = p.RealizedYieldUnitId
	                                    LEFT OUTER JOIN iw.ResourceString rs on rs.ResourceId = u.SymbolResourceId	
	                                    WHERE p.SupportId = @SupportId
                                ELSE
	                                SELECT (p.ObjectiveYield/u.COnversion) as Value, IsNULL(rs.Text, u.Symbol) as Symbol, 0 as IsRealizedYield, p.IsHarvestingDateLocked as IsHarvestingDateLocked FROM pv.plot p 
	                                    INNER JOIN pv.unit u on u.Id = p.YieldUnitId
	                                    LEFT OUTER JOIN iw.ResourceString rs on rs.ResourceId = u.SymbolResourceId	
	                                    WHERE p.SupportId = @SupportId;";

            // Picks the single closed action on this support with the latest ending date and
            // returns its operation name and date.
            string sqlLastAction =
                @"SELECT TOP 1 o.Name AS Name, a.EndingDate as Date FROM pv.plot p 
                                          INNER JOIN pv.ActionSupport ass ON p.SupportId = ass.SupportId AND p.DomainId = ass.DomainId
                                          INNER JOIN pv.Action a ON ass.ActionId = a.Id AND a.DomainId = ass.DomainId
                                          INNER JOIN pv.Operation o ON o.Id = a.OperationId
                                          WHERE p.SupportId = @SupportId AND a.ActionStatusId=@ActionStatusId ORDER BY a.EndingDate DESC;";

            // Ranks this support's actions with status 1 by ending date, finish time and action
            // order, keeps the top one, and divides its worked surface by a reference surface
            // chosen from its SPE kind or ZNT kind. A special surface of zero or less falls back
            // to the plot surface, and NOSPREAD uses the plot surface minus the largest special
            // surface: surface 10 with manure 4, liquid 6 and other 0 gives 4, so a worked surface
            // of 2 gives a ratio of 0.5.
            string sqlCheckProgressLastAction =
    @"
WITH LastAction AS
(
	SELECT ast.supportId, ast.ActionId, ast.domainId,
	ROW_NUMBER() OVER(ORDER BY A.EndingDate DESC, A.FinishTime DESC, A.ActionOrder DESC) AS Number FROM PV.ActionSupport ast
	INNER JOIN PV.Action A ON A.Id = ast.ActionId AND A.DomainId = ast.DomainId AND A.ActionStatusId = 1 
	WHERE Ast.SupportId = @SupportId AND ast.DomainId = @DomainId
)
SELECT 
	ast.WorkedSurface / 
	CASE 
		WHEN s.Code ='MANURE' THEN IIF(p.SPEManureSurface <= 0, p.Surface, p.SPEManureSurface)
		WHEN s.Code ='LIQMANURE' THEN IIF(p.SPELiquidManureSurface <= 0, p.Surface, p.SPELiquidManureSurface) 
		WHEN s.Code ='OTHER' THEN IIF(p.SPEOtherSurface <= 0, p.Surface, p.SPEOtherSurface)
		WHEN s.Code ='TOTAREA' THEN p.Surface 
		WHEN z.Code IN ('5','20','50','100','R3','R5','R10','R20') THEN pz.SpreadingSurface 
		WHEN s.Code ='NOSPREAD' THEN (SELECT (p.Surface - MAX(Surfaces.Area)) FROM (VALUES (p.SPEManureSurface, 1),(p.SPELiquidManureSurface,1),(p.SPEOtherSurface, 1),(0,1)) AS Surfaces(Area, IsEnabled) WHERE Surfaces.IsEnabled = 1) 
		ELSE p.Surface END AS Ratio 
FROM LastAction 
INNER JOIN PV.Plot p on p.SupportId = LastAction.SupportId and p.DomainId = LastAction.DomainId
INNER JOIN PV.ActionSupport ast on ast.ActionId = LastAction.ActionId and ast.SupportId = LastAction.SupportId and ast.DomainId = LastAction.DomainId
LEFT OUTER JOIN PV_System.SPEKind s ON s.Id = ast.SPEKindId 
LEFT OUTER JOIN pv.Plot_ZNTKind pz ON pz.PlotId = p.Id AND ast.ZNTKindId = pz.ZNTKindId AND pz.DomainId = p.DomainId 
LEFT OUTER JOIN pv.ZNTKind z ON z.Id = pz.ZNTKindId 
WHERE LastAction.Number = 1;";

            // Takes the latest supply used on this support by an operation of the kind in
            // @OperationKindId; on equal dates, the lower SupportOrder wins.
            string sqlGetLastTreatmentSupply =
                @"SELECT TOP 1
                                            a.EndingDate AS Date, 
	                                        s.Name AS Name, 
                                            assu.Quantity AS Quantity, 
	                                        ISNULL(rs.Text,u.Symbol) AS Symbol
                                            FROM pv.plot p
                                        INNER JOIN pv.ActionSupport_Supply assu ON assu.SupportId = p.SupportId AND assu.DomainId = p.DomainId
                                        INNER JOIN pv.Action a ON assu.ActionId = a.Id AND a.DomainId = assu.DomainId
                                        INNER JOIN pv.Supply s ON s.Id = assu.SupplyId AND s.DomainId = assu.DomainId
                                        INNER JOIN pv.Operation o ON a.OperationId = o.Id AND o.DomainId = a.DomainId
                                        INNER JOIN PV_System.OperationKind ok ON ok.Id = o.OperationKindId
                                        INNER JOIN pv.Unit u ON s.UnitId = u.Id
                                        LEFT OUTER JOIN iw.ResourceString rs ON rs.ResourceId = u.SymbolResourceId
                                        WHERE p.SupportId = @SupportId AND ok.Id = @OperationKindId ORDER BY Date DESC, assu.SupportOrder asc;";

            // For each closed action, supply and target, only the best-matching PhytoUse is kept:
            // sorting CropCropId and TargetId in descending order puts specific matches ahead of
            // generic NULL rows, and rn = 1 keeps that one. The reported date is the action's
            // ending date plus its DAR in days, the latest over all actions, e.g. D plus 14. The
            // second statement returns the plot's recorded harvesting date as a separate result
            // set.
            string sqlDar =
@" WITH dardar AS
                                (
                                    SELECT  a.Id, a.EndingDate, PU.PhytoSupplyId, PU.CropCropId, PU.TargetId, PU.DAR,
                                        rn = ROW_NUMBER() OVER(PARTITION BY a.id, pu.phytosupplyid, p.cropid, asu.targetid ORDER BY a.id, pu.phytosupplyid, pu.cropcropId DESC, pu.targetid DESC)
                                    FROM PV.Plot p
                                    INNER JOIN pv.ActionSupport ass on ass.SupportId = p.SupportId AND ass.DomainId = p.DomainId
                                    INNER JOIN pv.Action a ON ass.ActionId = a.Id AND a.DomainId = ass.DomainId
                                    INNER JOIN pv.ActionSupply asu ON asu.ActionId = a.Id AND asu.DomainId = a.DomainId
                                    INNER JOIN pv.ActionSupport_Supply assu ON assu.SupportId = ass.SupportId and assu.ActionId = a.Id AND assu.DomainId = ass.DomainId
                                    INNER JOIN pv.Supply s ON s.Id = assu.SupplyId AND s.DomainId = assu.DomainId
                                    INNER JOIN pv.PhytoUse pu ON pu.PhytoSupplyId = s.Id AND pu.DomainId = s.DomainId
                                    WHERE p.SupportId = @SupportId AND asu.TargetId IS NOT NULL AND p.CropId IS NOT NULL
                                        AND(PU.TargetId = asu.TargetId OR PU.TargetId IS NULL)
                                        AND(PU.CropCropId = p.CropId OR PU.CropCropId IS NULL)
                                        AND A.ActionStatusid = @ActionStatusId
                                )
                                SELECT TOP 1 DATEADD(day, dardar.DAR, dardar.EndingDate) as Dar FROM dardar WHERE rn = 1  ORDER BY Dar DESC

                                SELECT p.HarvestingDate as Value FROM pv.plot p WHERE p.SupportId = @SupportId";

            // Six result sets come back in a fixed order: yield, last operation, progress ratio,
            // last treatment supply, DAR date, recorded date. The reader below consumes them in
            // exactly this order, so any change here must be mirrored there.
            StringBuilder sql = new StringBuilder();
            sql.Append(sqlHarvest);
            sql.AppendLine();
            sql.Append(sqlLastAction);
            sql.AppendLine();
            sql.Append(sqlCheckProgressLastAction);
            sql.AppendLine();
            sql.Append(sqlGetLastTreatmentSupply);
            sql.AppendLine();
            // sqlDar holds two statements, which is why five strings produce six result sets.
            sql.Append(sqlDar);

            // Initialize data access session
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Create data access command
                using (var command = session.CreateSqlCommand(sql.ToString()))
                {
                    // @SupportId is shared by every statement in the batch, so all six sets
                    // describe the same support.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                    // The Treatment kind id is parsed from its enum data value with the invariant
                    // culture, like the element ids in the ferti loaders.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationKindId", Int32.Parse(Lanlavik.Data.EnumHelper.GetDataValue(OperationKinds.Treatment), CultureInfo.InvariantCulture)));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (Int32)Lanlavik.PV.Common.ActionStatus.Closed));
                    // Among these statements, only the progress query reads @DomainId; the others
                    // filter on @SupportId alone.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // Execute SQL and parse data
                    using (var dr = command.ExecuteReader())
                    {
                        PlotGraphHomeItem item = new PlotGraphHomeItem();

                        // Get Harvest Info for this plot
                        while (dr.Read())
                        {
                            // Each loop keeps the last row it reads; if a set has no rows, the
                            // matching fields keep their defaults.
                            item.Yield = dr.GetNullableValue<decimal>("Value");
                            item.YieldUnitSymbol = dr.GetValue<string>("Symbol", string.Empty);
                            item.IsRealizedYield = dr.GetValue<int>("IsRealizedYield") == 1;
                            // The flag is read as a short and compared with 1, so any other stored
                            // value counts as not locked.
                            item.IsHarvestingDateLocked = dr.GetValue<short>("IsHarvestingDateLocked") == 1;
                        }


                        // Get Last Operation Info
                        if (dr.NextResult())
                        {
                            while (dr.Read())
                            {
                                item.LastOperationName = dr.GetValue<string>("Name", string.Empty);
                                // ToShortDateString uses the current thread culture, so the date's
                                // text follows the caller's settings.
                                item.LastOperationDate = dr.GetValue<DateTime>("Date").ToShortDateString();
                            }
                        }

                        // Get SPE Ratio for last action
                        if (dr.NextResult())
                        {
                            while (dr.Read())
                            {
                                // A null ratio is read as zero, and the field also keeps its
                                // default when the progress query returns no row.
                                item.RatioProgressLastAction = dr.GetValue<decimal>("Ratio", decimal.Zero);
                            }
                        }

                        // Get Last Treatment PhytoSupply
                        if (dr.NextResult())
                        {
                            while (dr.Read())
                            {
                                item.LastTreatmentSupply = dr.GetValue<string>("Name", string.Empty);
                                // The quantity is divided by the area passed in and printed with
                                // at most two decimals, e.g. quantity 5 on area 2 gives "Name -
                                // 2.5 L/ha" when the symbols are L and ha; an area of zero throws
                                // once a row is found.
                                decimal qty = dr.GetValue<decimal>("Quantity") / area;
                                item.LastTreatmentSupply += " - " + qty.ToString("0.##", CultureInfo.InvariantCulture) + " " + dr.GetValue<string>("Symbol", string.Empty) + "/" + unitSurfaceSymbol;
                                item.LastTreatmentDate = dr.GetValue<DateTime>("Date").ToShortDateString();
                            }
                        }

                        if (dr.NextResult())
                        {
                            while (dr.Read())
                            {
                                // Stays null when no closed action has a matching PhytoUse or when
                                // the plot has no crop.
                                item.HarvestingDateDar = dr.GetNullableValue<DateTime>("Dar");
                            }
                        }

                        if (dr.NextResult())
                        {
                            while (dr.Read())
                            {
                                // Holds the plot's HarvestingDate as stored; NULL in the database
                                // gives null here.
                                item.HarvestingDateLockedOrInit = dr.GetNullableValue<DateTime>("Value");
                            }
                        }

                        // The item is published only after every result set has been consumed, so
                        // a failure while reading leaves Value null.
                        result.Value = item;
                    }
                }

                if (!result.HasViolations())
                {
                    // The session completes only when no violation was recorded while running the
                    // batch or reading its results.
                    session.Complete();
                }
            }

            return result;
        }
        #endregion Load home data        
    }
}
