using System;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of a work sheet of the chosen actions: the company and the farm group they belong to.
    /// </summary>
    public class WorkSheetPrintingParameters : ActionSelectionPrintingParameters
    {
        /// <summary>The company of the chosen actions.</summary>
        public Guid SelectionCompanyId { get; set; }

        /// <summary>The farm group of the chosen actions.</summary>
        public Guid SelectionFarmGroupId { get; set; }
    }
}
