/*
 * Checks excluded areas that point to a plot against the PV.Plot table. The lookup is left to a
 * sync rule helper that is created once, and any findings are collected in the BusinessResult that
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public class ExcludedAreaRuleService
	{
		public SyncExcludedAreaRuleService SyncExcludedAreaRuleService
		{
			get
			{
				SyncExcludedAreaRuleService result;
				// The helper is built on first read, and that same instance is returned on every
				// later read.
				if ((result = this._syncExcludedAreaRuleService) == null)
				{
					result = (this._syncExcludedAreaRuleService = new SyncExcludedAreaRuleService());
				}
				return result;
			}
		}

		public BusinessResult CheckLinkedData(List<ExcludedArea> excludedAreas)
		{
			ParameterHelper.CheckNullParameter(excludedAreas, "excludedAreas");
			BusinessResult businessResult = new BusinessResult();
			if (excludedAreas.Any<ExcludedArea>())
			{
				// Areas with a null or empty PlotId are dropped, so only linked areas are checked
				// by the Id column. An empty input skips the check and returns an empty result.
				List<ExcludedArea> collection = new List<ExcludedArea>(from item in excludedAreas
				where !GuidHelper.IsNullOrEmpty(item.PlotId)
				select item);
				this.SyncExcludedAreaRuleService.CheckExistingData(collection, (ExcludedArea item) => (Guid?)item.PlotId, new SyncExcludedAreaMessageParameters
				{
					MessageId = "Core.Map.Spreading.Message.DeletedExcludedAreaPlotSyncMessage",
					ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
				}, "PV.Plot", "Id", businessResult);
			}
			return businessResult;
		}

		private SyncExcludedAreaRuleService _syncExcludedAreaRuleService;
	}
}
