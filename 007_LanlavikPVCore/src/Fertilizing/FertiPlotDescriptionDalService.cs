/*
 * Merges the compute-tool flag and plots group from each ferti plot's description into
 * PV.FertiPlotDescription through MergeDalHelper, passing the rows as
 * PV.FertiPlotDescriptionTableType.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class FertiPlotDescriptionDalService
    {
        /// <summary>
        /// Must be set before Merge, since it is handed to the helper.
        /// </summary>
        public ConnectBase Connect { get; set; }
        public BusinessResult BusinessResult { get; } = new BusinessResult();

        public void Merge(IEnumerable<FertiPlot> fertiPlots)
        {
            // Each MergeData maps a column to a value taken from the plot. DomainId comes from the
            // current domain rather than from the plot. DomainId and FertiPlotId are the two
            // entries flagged true.
            var helper = new MergeDalHelper<Common.Fertilizing.FertiPlot, Engine.Fertilizing.SqlDataExceptionHandlerFertiPlot>
            {
                Columns = new List<MergeData<Common.Fertilizing.FertiPlot>>
                {
                    new("FertiPlotId", typeof(Guid), f => f.Id, true),
                    new("DomainId", typeof(int), f => SqlQueryService.GetCurrentDomainId(), true),
                    new("ComputeToolUse", typeof(bool), f => f.FertiPlotDescription.ComputeToolUse),
                    new("FertiPlotsGroup", typeof(string), f => f.FertiPlotDescription.FertiPlotsGroup),
                },
                Connect = Connect
            };

            helper.ExecuteMerge(fertiPlots, "PV.FertiPlotDescription", "PV.FertiPlotDescriptionTableType");
            // Helper errors are copied into this instance's BusinessResult. That result is created
            // once, so it accumulates over repeated Merge calls.
            BusinessResult.Merge(helper.BusinessResult);
        }
    }
}
