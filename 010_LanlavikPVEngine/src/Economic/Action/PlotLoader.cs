/*
 * Loads the plots of a set of supports for an economic action. Along with each plot it loads the
 * harvest totals recorded on its support by other actions and the number of vine feet planted on
 * it. Load stores the support and action ids in fields, runs LoadPlots to fill _plots, then
 * CompletePlantedGrapeInfo to sum feet per plot into _feetNumbers, and finally copies those sums
 * onto the plots. LoadPlotFeetNumber reuses the second step for bare plot ids. Both public methods
 * overwrite the shared _plots and _feetNumbers fields, so calls on one instance must not overlap.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Action
{
    public class PlotLoader
    {
        private readonly Connect _connect;
        private readonly BusinessResult _businessResult;
        private HashSet<Guid> _supportIds;
        private Guid _actionId;
        private List<Common.Economic.Action.Plot> _plots;
        private Dictionary<Guid, int?> _feetNumbers;

        public PlotLoader(BusinessResult businessResult, Connect connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }
        public List<Common.Economic.Action.Plot> Load(HashSet<Guid> supportIds, Guid actionId)
        {
            _supportIds = supportIds;
            _actionId = actionId;

            LoadPlots();

            CompletePlantedGrapeInfo();

            // Plots with no planted grape rows are absent from _feetNumbers and keep the
            // RealVineFeetNumber they were created with.
            foreach (Common.Economic.Action.Plot plot in _plots)
            {
                if (_feetNumbers.ContainsKey(plot.Id))
                    plot.RealVineFeetNumber = _feetNumbers[plot.Id];
            }

            return _plots;
        }

        /// <summary>
        /// Builds stub plots carrying only an Id so CompletePlantedGrapeInfo can query them,
        /// replacing _plots. Every requested id appears in the result, with null when the plot has
        /// no planted grape rows in the current domain or all of its feet counts are null. Since
        /// plotIds is a HashSet, result.Add never meets a duplicate key.
        /// </summary>
        public Dictionary<Guid, int?> LoadPlotFeetNumber(HashSet<Guid> plotIds)
        {
            Dictionary<Guid, int?> result = new Dictionary<Guid, int?>();

            _plots = plotIds.Select(item => new Common.Economic.Action.Plot { Id = item }).ToList();

            CompletePlantedGrapeInfo();

            foreach (Common.Economic.Action.Plot plot in _plots)
            {
                int? realVineFeetNumber = null;
                if (_feetNumbers.ContainsKey(plot.Id))
                    realVineFeetNumber = _feetNumbers[plot.Id];

                result.Add(plot.Id, realVineFeetNumber);
            }

            return result;
        }

        private void LoadPlots()
        {
            _plots = new List<Common.Economic.Action.Plot>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                // The batch first copies the matching plots into @Results with the flag at 0, then
                // overwrites the harvest columns per support, then returns the table. Plots whose
                // support has no qualifying harvest keep a null HarvestQuantity, a 0 flag and a
                // null UnitKindCode.
                string query =  @"
DECLARE @Results TABLE
(
	SupportId uniqueidentifier not null,
	Id uniqueidentifier not null,
	Surface decimal,
	RealizedYield decimal,
	RealizedYieldUnitId uniqueidentifier,
	YieldUnitId uniqueidentifier,
	ObjectiveYield decimal,
	HarvestQuantity decimal,
    CropId uniqueidentifier,
    IsDifferentUnitKindCode smallint,
	UnitKindCode nvarchar(10)
);

INSERT INTO @Results (SupportId, Id, Surface, RealizedYield, RealizedYieldUnitId, YieldUnitId, ObjectiveYield, CropId, IsDifferentUnitKindCode)
SELECT P.SupportId, P.Id, P.Surface, P.RealizedYield, P.RealizedYieldUnitId, P.YieldUnitId, P.ObjectiveYield, P.CropId, 0
FROM PV.Plot P
WHERE P.SupportId IN (SELECT Id FROM @SupportIds) AND P.DomainId = @DomainId;

WITH CTE AS 
(
	SELECT
        ASHM.SupportId AS SupportId,
        SUM(ASHM.Quantity) AS Quantity,
		CASE WHEN MIN(U.UnitKindCode) <> MAX(U.UnitKindCode) THEN 1 ELSE 0 END AS IsDifferentUnitKindCode,
		MIN(U.UnitKindCode) AS UnitKindCode
	FROM PV.ActionSupport_HarvestMovement ASHM 
	INNER JOIN PV.Harvest H ON ASHM.HarvestId = H.Id AND ASHM.DomainId = H.DomainId
    INNER JOIN PV.ActionSupport_Harvest ASH ON ASH.ActionId = ASHM.ActionId AND ASH.HarvestId = ASHM.HarvestId AND ASH.SupportId = ASHM.SupportId AND ASH.DomainId = ASHM.DomainId	
    INNER JOIN PV.Unit U ON ASH.UnitId = U.Id
	WHERE ASHM.SupportId IN (SELECT Id FROM @SupportIds) AND ASHM.ActionId <> @ActionId AND ASHM.DomainId = @DomainId
	GROUP BY ASHM.SupportId
)
UPDATE @Results
SET
    HarvestQuantity = CTE.Quantity,
    IsDifferentUnitKindCode = CTE.IsDifferentUnitKindCode,
    UnitKindCode = CTE.UnitKindCode
FROM @Results Result
INNER JOIN CTE ON Result.SupportId = CTE.SupportId;

SELECT
	Id,
    SupportId,
	Surface,
    SupportId,
    RealizedYield,
    RealizedYieldUnitId,
	YieldUnitId,
	ObjectiveYield,
	HarvestQuantity,
    CropId,
    IsDifferentUnitKindCode,
	UnitKindCode
FROM @Results;";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", _supportIds));
                    // Harvest movements belonging to the action being loaded are excluded through
                    // @ActionId, so HarvestQuantity only counts what other actions harvested on
                    // the support.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ActionId", _actionId));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Common.Economic.Action.Plot plot = new Common.Economic.Action.Plot();
                            plot.Id = dataReader.GetGuidValue("Id");
                            plot.SupportId = dataReader.GetGuidValue("SupportId");
                            // Surface is read with a 0M default, while the other numeric columns
                            // are read as nullable values.
                            plot.Surface = dataReader.GetValue("Surface", 0M);
                            plot.RealizedYield = dataReader.GetNullableValue<decimal>("RealizedYield");
                            plot.RealizedYieldUnitId = dataReader.GetNullableValue<Guid>("RealizedYieldUnitId");
                            plot.YieldUnitId = dataReader.GetNullableValue<Guid>("YieldUnitId");
                            plot.ObjectiveYield = dataReader.GetNullableValue<decimal>("ObjectiveYield");
                            plot.HarvestQuantity = dataReader.GetNullableValue<decimal>("HarvestQuantity");
                            plot.CropId = dataReader.GetNullableValue<Guid>("CropId");
                            // Quantities are summed across units without conversion. For example,
                            // movements of 10 and 5 whose harvest units are of two different kinds
                            // give HarvestQuantity 15, flag 1 and the smaller kind code, so the
                            // flag marks a total that mixes unit kinds. Totals are computed per
                            // support, so every plot on a support gets the same values.
                            plot.IsDifferentUnitKindCode = dataReader.GetValue<short>("IsDifferentUnitKindCode") == 1;
                            plot.UnitKindCode = dataReader.GetStringValue("UnitKindCode");

                            _plots.Add(plot);
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        private void CompletePlantedGrapeInfo()
        {
            // _feetNumbers is reset before the early return, so callers can always look it up even
            // when there are no plots.
            _feetNumbers = new Dictionary<Guid, int?>();

            if (_plots == null || _plots.Count == 0)
                return;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                // SUM skips null feet counts. A plot whose rows are all null gets a null total,
                // which is why the values are int?.
                string query = @"
SELECT PlotId, SUM(RealVineFeetNumber) FeetCount 
FROM PV.PlantedGrape
WHERE DomainId = @DomainId AND PlotId IN (SELECT Id FROM @Ids)
GROUP BY PlotId ;";

				using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
				{
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

					// The ids come from _plots, so this step serves both the full plots from
					// LoadPlots and the id-only stubs built by LoadPlotFeetNumber.
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", _plots.Select(item => item.Id)));

					using (DataAccessReaderResult dataReader = command.ExecuteReader())
					{
						while (dataReader.Read())
						{
							Guid id = dataReader.GetGuidValue("PlotId");
							// GROUP BY PlotId returns one row per plot, so each id is normally
							// added once.
							if (!_feetNumbers.ContainsKey(id))
								_feetNumbers.Add(id, dataReader.GetNullableValue<int>("FeetCount"));
						}
					}
				}
				if (_businessResult.IsSuccess)
					dataAccessSession.Complete();
			}
        }
    }
}
