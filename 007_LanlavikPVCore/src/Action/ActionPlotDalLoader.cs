/*
 * Fills the ActionPlots collection of already loaded actions from one query over PV.ActionSupport
 * joined to PV.Plot. Load passes the dictionary's keys as a table-valued parameter, runs the query
 * in a data session and hands the reader to Read. Read relies on the rows being ordered by
 * ActionId, so it can group them per action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Action
{
	public class ActionPlotDalLoader
	{
		public ConnectBase Connect { get; set; }

		public BusinessResult Br { get; private set; }

		public ActionFilter Filter { get; set; }

		public Unit PlotUnit { get; set; }

		public ActionPlotDalLoader(ConnectBase connect, BusinessResult br)
		{
			Connect = connect;
			Br = br;
		}

		private void Read(Dictionary<Guid, Lanlavik.PV.Common.Action.Action> actions, DataAccessReaderResult reader)
		{
			var previousActionId = Guid.Empty;
			var factor = 1M;
			// Worked surfaces are divided by the plot unit's conversion only when there is no
			// filter or the filter asks for synchronization. For example, a stored 25000 with
			// Conversion 10000 becomes 2.5; in every other case the value stays as stored.
			if ((Filter == null || Filter.UnitConversionMode == UnitConversionMode.Synchronization) && PlotUnit != null)
				factor = PlotUnit.Conversion;
			Lanlavik.PV.Common.Action.Action action = null;
			while (reader.Read())
			{
				var actionId = reader.GetGuidValue("ActionId");
				// A new ActionId starts a fresh collection that replaces any previous one; actions
				// with no returned rows keep the ActionPlots they already had.
				if (actionId != previousActionId)
				{
					action = actions[actionId];
					action.ActionPlots = new ActionPlotCollection();
				}

				var actionPlot = new ActionPlot();

				actionPlot.ActionId = reader.GetGuidValue("ActionId");
				actionPlot.SupportId = reader.GetGuidValue("SupportId");
				actionPlot.SPEKindId = reader.GetNullableValue<Guid>("SPEKindId");
				actionPlot.ZNTKindId = reader.GetNullableValue<Guid>("ZNTKindId");
				actionPlot.GrowthStageId = reader.GetNullableValue<Guid>("GrowthStageId");
				actionPlot.WorkedSurface = reader.GetValue<decimal>("WorkedSurface") / factor;
				actionPlot.PlotId = reader.GetGuidValue("Id");
				actionPlot.PlotSurfaceId = EntityKey.Create(new LookupPlotSurfaceKind { Id = actionPlot.SurfaceKindId, PlotId = actionPlot.PlotId });
				actionPlot.Comment = reader.GetStringValue("Comment");
				actionPlot.ActionSupportId = reader.GetGuidValue("ActionSupportId");
				actionPlot.GuidanceId = reader.GetNullableValue<Guid>("GuidanceId");
				actionPlot.FarmId = reader.GetGuidValue("FarmId");
				actionPlot.PhenologicalStageId = reader.GetNullableValue<short>("PhenologicalStageId");

				if (action != null) action.ActionPlots.Add(actionPlot);

				previousActionId = actionId;
			}
		}

		public void Load(Dictionary<Guid, Lanlavik.PV.Common.Action.Action> actions)
		{
			var query = @"Select  
ast.ActionId,
ast.SupportId,
ast.SPEKindId,
ast.ZNTKindId,
ast.GrowthStageId,
ast.WorkedSurface,
ast.Comment,
ast.RecognitionId as ActionSupportId,
ast.GuidanceId,
ast.PhenologicalStageId,
p.Id,
p.FarmId
from PV.ActionSupport ast 
inner join PV.Plot p ON p.supportId = ast.supportId and p.domainid = ast.domainid
where ast.ActionId in (select Id from @ActionIds) and ast.domainid = @domainid
order by ast.ActionId, ast.SupportOrder";

			using (var ses = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, Br))
			{
				using (var cmd = ses.CreateSqlCommand(query))
				{
					cmd.Parameters.Clear();
					// Every dictionary key is sent, so each row's ActionId is found when Read
					// looks it up.
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actions.Keys.ToList()));
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					
					using (var reader = cmd.ExecuteReader())
					{
						Read(actions, reader);
					}

				}
				// The session is completed only when the business result reports success;
				// otherwise it is disposed without Complete.
				if (Br.IsSuccess) ses.Complete();
			}
		}
	}
}
