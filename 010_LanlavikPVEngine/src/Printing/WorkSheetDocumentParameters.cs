using System;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the work sheet.
    /// </summary>
    public class WorkSheetDocumentParameters : ActionSelectionDocumentParameters
    {
        /// <summary>
        /// Third who decided the work.
        /// </summary>
        public Guid? DecisionMakerId { get; set; }

        /// <summary>
        /// Work provider (ETA) doing the work.
        /// </summary>
        public Guid? ETAId { get; set; }

        /// <summary>
        /// Where the empty plant-protection packaging goes.
        /// </summary>
        public EVPPDestination EVPPDestination { get; set; }

        /// <summary>
        /// Where the sprayer is filled.
        /// </summary>
        public FillingPlace FillingPlace { get; set; }

        /// <summary>
        /// How the good progress of the work is ensured.
        /// </summary>
        public GoodProgressWork GoodProgressWork { get; set; }

        /// <summary>
        /// 1 when the annex is printed.
        /// </summary>
        public short IsAnnexPrinted { get; set; }

        /// <summary>
        /// Where the sprayer is rinsed.
        /// </summary>
        public PulveRinsingPlace PulveRinsingPlace { get; set; }

        /// <summary>
        /// Who provides the supplies.
        /// </summary>
        public SupplyProvider SupplyProvider { get; set; }

        /// <summary>
        /// Where the supplies are taken.
        /// </summary>
        public SupplyTakePlace SupplyTakePlace { get; set; }

        /// <summary>
        /// Whether anti-drift nozzles are used.
        /// </summary>
        public UsingAntiDriftNozzles UsingAntiDriftNozzles { get; set; }
    }
}
