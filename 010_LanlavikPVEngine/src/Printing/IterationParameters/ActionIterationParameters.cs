using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the Action iteration, set by the reporting request before the print.
    /// </summary>
    public class ActionIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Action statuses printed.
        /// </summary>
        public List<int> ActionStatusIds { get; set; }

        /// <summary>
        /// Kind of amount printed.
        /// </summary>
        public int? AmountKindId { get; set; }

        /// <summary>
        /// Prints the costs.
        /// </summary>
        public short DisplayCost { get; set; }

        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid? HarvestYearId { get; set; }

        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedPlotIds { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// Kind of supply cost printed.
        /// </summary>
        public int? SupplyCostKindId { get; set; }

        public Guid? ETAId { get; set; }

        public Guid? DecisionMakerId { get; set; }

        public SupplyProvider SupplyProvider { get; set; }

        public SupplyTakePlace SupplyTakePlace { get; set; }

        public FillingPlace FillingPlace { get; set; }

        public UsingAntiDriftNozzles UsingAntiDriftNozzles { get; set; }

        public PulveRinsingPlace PulveRinsingPlace { get; set; }

        public EVPPDestination EVPPDestination { get; set; }

        public GoodProgressWork GoodProgressWork { get; set; }
    }
}
