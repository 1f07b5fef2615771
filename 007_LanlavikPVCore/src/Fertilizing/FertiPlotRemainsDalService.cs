/*
 * Stores the remains, rainfall and irrigation figures held in each FertiPlot's
 * FertiPlotDescription through a MergeDalHelper. Merge maps the plot Id, the current domain id and
 * the description values to named columns. It then passes the plots, a target name and a table
 * type name to the helper, and hands the helper's BusinessResult to the service's own. Values are
 * copied unchanged, unlike the division by 10000 in FertiPlotPreviousInputDescriptionDalService.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanlavik.PV.Core.Fertilizing
{
	public class FertiPlotRemainsDalService
	{
		/// <summary>
		/// Copied into the helper that Merge builds, so it must be assigned before Merge is called.
		/// </summary>
		public ConnectBase Connect { get; set; }

		/// <summary>
		/// A single instance for the service's lifetime, into which every Merge call reports its
		/// helper's result.
		/// </summary>
		public BusinessResult BusinessResult { get; } = new BusinessResult();

		public void Merge(IEnumerable<FertiPlot> fertiPlots)
		{
			// For RemainsDataSourceKindId, Unknown becomes null. Any other kind is turned into its
			// string value and parsed with the invariant culture, so a string value of "3" becomes
			// 3. A null string gives 0, and a non-numeric string makes Convert.ToInt32 throw a
			// FormatException. The DomainId lambda ignores the plot and gives every row the same
			// current domain id.
			var mergeDalHelper = new MergeDalHelper<FertiPlot, SqlDataExceptionHandlerFertiPlot>
			{
				Columns = new List<MergeData<FertiPlot>>
				{
					new MergeData<FertiPlot>("FertiPlotId", typeof(Guid), f => f.Id, true),
					new MergeData<FertiPlot>("DomainId", typeof(int), f => SqlQueryService.GetCurrentDomainId(), true),
					new MergeData<FertiPlot>("RemainsDataSourceKindId", typeof(int), f => f.FertiPlotDescription.RemainsDataSourceKind == FertiDataSourceKind.Unknown ? null : Convert.ToInt32(EnumHelperPV.StringValueOf(f.FertiPlotDescription.RemainsDataSourceKind), CultureInfo.InvariantCulture), false, true),
					new MergeData<FertiPlot>("FieldOctoberFebruaryPluvio", typeof(decimal), f => f.FertiPlotDescription.FieldOctoberFebruaryPluvio),
					new MergeData<FertiPlot>("FieldOctoberAprilPluvio", typeof(decimal), f => f.FertiPlotDescription.FieldOctoberAprilPluvio),
					new MergeData<FertiPlot>("PreviousMineralizedNitrogen", typeof(decimal), f => f.FertiPlotDescription.PreviousMineralizedNitrogen),
					new MergeData<FertiPlot>("ResiduAnalysisDate", typeof(DateTime), f => f.FertiPlotDescription.ResiduAnalysisDate),
					new MergeData<FertiPlot>("EstimatedRemains", typeof(decimal), f => f.FertiPlotDescription.EstimatedRemains),
					new MergeData<FertiPlot>("InputRemainsNO3Horizon1", typeof(decimal), f => f.FertiPlotDescription.InputRemainsNO3Horizon1),
					new MergeData<FertiPlot>("InputRemainsNO3Horizon2", typeof(decimal), f => f.FertiPlotDescription.InputRemainsNO3Horizon2),
					new MergeData<FertiPlot>("InputRemainsNO3Horizon3", typeof(decimal), f => f.FertiPlotDescription.InputRemainsNO3Horizon3),
					new MergeData<FertiPlot>("InputRemainsNO3Horizon4", typeof(decimal), f => f.FertiPlotDescription.InputRemainsNO3Horizon4),
					new MergeData<FertiPlot>("InputRemainsNH4Horizon1", typeof(decimal), f => f.FertiPlotDescription.InputRemainsNH4Horizon1),
					new MergeData<FertiPlot>("InputRemainsNH4Horizon2", typeof(decimal), f => f.FertiPlotDescription.InputRemainsNH4Horizon2),
					new MergeData<FertiPlot>("RemainsBegWinter", typeof(decimal), f => f.FertiPlotDescription.RemainsBegWinter),
					new MergeData<FertiPlot>("IsIrrigatedPrevious", typeof(bool), f => f.FertiPlotDescription.IsIrrigatedPrevious),
				},
				Connect = Connect
			};
			// Each plot produces one row built from the column map above. The target and table
			// type names must match the columns listed there.
			mergeDalHelper.ExecuteMerge(fertiPlots, "PV.FertiPlotRemains", "PV.FertiPlotRemainsTableType");
			// Hands the helper's outcome to this service's BusinessResult, so callers read it from
			// the service.
			BusinessResult.Merge(mergeDalHelper.BusinessResult);
		}
	}
}
