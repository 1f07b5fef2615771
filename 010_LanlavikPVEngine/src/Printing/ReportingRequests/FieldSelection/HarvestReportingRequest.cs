/*
 * Harvest reporting request that, after the base iteration setup, builds
 * HarvestDocumentParameters. Its action status ids are copied from DocumentParameters or default
 * to 1.
 */
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection
{
    /// <summary>
    /// Reporting request for the harvest document
    /// </summary>
    public sealed class HarvestReportingRequest : PlotSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();

            var specificParameters = new HarvestDocumentParameters();
            // A non-null but empty list is copied as empty; only a null list triggers the default
            // id 1.
            if (this.DocumentParameters.ActionStatusIds != null)
            {
                specificParameters.ActionStatusIds.AddRange(this.DocumentParameters.ActionStatusIds);
            }
            else
            {
                specificParameters.ActionStatusIds.Add(1);
            }


            SpecificParameters = specificParameters;
        }
    }
}
