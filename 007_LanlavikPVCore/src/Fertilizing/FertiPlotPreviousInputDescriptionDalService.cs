/*
 * Stores the earlier nutrient doses of a batch of FertiPlot objects through a MergeDalHelper.
 * Merge maps each plot's Id, the current domain id and its PreviousInputDescription doses to named
 * columns. It then passes the plots, a target name and a table type name to the helper, and hands
 * the helper's BusinessResult to the service's own. Connect is copied into the helper when the
 * helper is built, so it must be set before Merge is called.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing
{
	public class FertiPlotPreviousInputDescriptionDalService
	{
		/// <summary>
		/// Read once per Merge call, when the helper is created. A later change does not reach a
		/// helper that already exists.
		/// </summary>
		public ConnectBase Connect { get; set; }

		/// <summary>
		/// Get-only with an initializer, so one instance lasts for the service's lifetime and every
		/// Merge call reports into it.
		/// </summary>
		public BusinessResult BusinessResult { get; } = new BusinessResult();

		public void Merge(IEnumerable<FertiPlot> fertiPlots)
		{
			// Each dose is divided by 10000 as a nullable decimal, so a missing dose gives null
			// rather than an exception, and a dose of 25000 is sent as 2.5. The DomainId lambda
			// ignores the plot, so every row gets the current domain id.
			var mergeDalHelper = new MergeDalHelper<FertiPlot, SqlDataExceptionHandlerFertiPlot>
			{
				Columns = new List<MergeData<FertiPlot>>
				{
					new MergeData<FertiPlot>("FertiPlotId", typeof(Guid), f => f.Id, true),
					new MergeData<FertiPlot>("DomainId", typeof(int), f => SqlQueryService.GetCurrentDomainId(), true),
					new MergeData<FertiPlot>("PreviousMineralIntakeDoseN", typeof(decimal), f => f.PreviousInputDescription.PreviousMineralIntakeDoseN / (decimal?)10000),
					new MergeData<FertiPlot>("PreviousMineralIntakeDoseP", typeof(decimal), f => f.PreviousInputDescription.PreviousMineralIntakeDoseP / (decimal?)10000),
					new MergeData<FertiPlot>("PenultimateMineralIntakeDoseP", typeof(decimal), f => f.PreviousInputDescription.PenultimateMineralIntakeDoseP / (decimal?)10000),
					new MergeData<FertiPlot>("PreviousMineralIntakeDoseK", typeof(decimal), f => f.PreviousInputDescription.PreviousMineralIntakeDoseK / (decimal?)10000),
					new MergeData<FertiPlot>("PenultimateMineralIntakeDoseK", typeof(decimal), f => f.PreviousInputDescription.PenultimateMineralIntakeDoseK / (decimal?)10000),
					new MergeData<FertiPlot>("PreviousMineralIntakeDoseMG", typeof(decimal), f => f.PreviousInputDescription.PreviousMineralIntakeDoseMG / (decimal?)10000),
					new MergeData<FertiPlot>("PenultimateMineralIntakeDoseMG", typeof(decimal), f => f.PreviousInputDescription.PenultimateMineralIntakeDoseMG / (decimal?)10000),
					new MergeData<FertiPlot>("PreviousMineralIntakeDoseCa", typeof(decimal), f => f.PreviousInputDescription.PreviousMineralIntakeDoseCa / (decimal?)10000),
					new MergeData<FertiPlot>("PenultimateMineralIntakeDoseCa", typeof(decimal), f => f.PreviousInputDescription.PenultimateMineralIntakeDoseCa / (decimal?) 10000),
					new MergeData<FertiPlot>("Minus3MineralIntakeDoseCa", typeof(decimal), f => f.PreviousInputDescription.Minus3MineralIntakeDoseCa / (decimal?) 10000),
					new MergeData<FertiPlot>("Minus4MineralIntakeDoseCa", typeof(decimal), f => f.PreviousInputDescription.Minus4MineralIntakeDoseCa / (decimal?) 10000),
					new MergeData<FertiPlot>("Minus5MineralIntakeDoseCa", typeof(decimal), f => f.PreviousInputDescription.Minus5MineralIntakeDoseCa / (decimal?) 10000),
				},
				Connect = Connect
			};
			// The column map above decides which plot values reach the helper. A dose left out of
			// the list is not sent.
			mergeDalHelper.ExecuteMerge(fertiPlots, "PV.FertiPlotPreviousInputDescription", "PV.FertiPlotPreviousInputDescriptionTableType");
			// Without this step, the outcome the helper records would be lost to callers reading
			// this service's BusinessResult.
			BusinessResult.Merge(mergeDalHelper.BusinessResult);
		}
	}
}
