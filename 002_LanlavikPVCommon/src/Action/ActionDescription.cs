using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Description of an action.</summary>
    public class ActionDescription
    {
        /// <summary>Value of <see cref="ActionStatuses"/>.</summary>
        public int ActionStatusId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid OperationId { get; set; }

        public DateTime? StartingDate { get; set; }

        public string Comment { get; set; }

        /// <summary>Plots the action was created on, used when its ActionPlots are not loaded.</summary>
        public List<Guid> InitialPlotsIds { get; set; } = new List<Guid>();

        public DateTime? EndingDate { get; set; }

        /// <summary>Start time, in minutes from midnight (0 to 1439).</summary>
        public int? StartTime { get; set; }

        /// <summary>Finish time, in minutes from midnight (0 to 1439).</summary>
        public int? FinishTime { get; set; }

        /// <summary>Duration, in minutes.</summary>
        public int? Duration { get; set; }

        /// <summary>Drench (spray) volume of the whole action.</summary>
        public decimal DrenchVolume { get; set; }

        /// <summary>Drench volume per area unit.</summary>
        public decimal? DrenchVolumeByHa { get; set; }

        /// <summary>Value of Support.SupportKinds: what the action is made on.</summary>
        public int SupportKindId { get; set; }

        public Guid? MotivationId { get; set; }

        /// <summary>Advice (fertilizing plan) the action was advised by.</summary>
        public Guid? AdviceId { get; set; }

        /// <summary>Value of <see cref="VisibleKindActionDescription"/>.</summary>
        public short? IsVisible { get; set; }

        /// <summary>Where the action was last changed.</summary>
        public ActionOrigins LastUserModificationOrigin { get; set; }

        public DateTime? LastUserModificationUTCDate { get; set; }

        /// <summary>Source the action was entered from; null when entered by hand.</summary>
        public short? SourceId { get; set; }

        /// <summary>The action this one was made from (its origin), as the device synchronisation maps them.</summary>
        public Guid OriginId { get; set; }

        /// <summary>1 when the action is an early one computed by the fertilizing engine.</summary>
        public short IsBellatroPreco { get; set; }

        /// <summary>The action is left out of the phyto diagnosis, since DiagPhytoExcludedDate by DiagPhytoExcludedUserId.</summary>
        public bool IsDiagPhytoExcluded { get; set; }

        public DateTime? DiagPhytoExcludedDate { get; set; }

        public Guid? DiagPhytoExcludedUserId { get; set; }

        /// <summary>Agronomist (a third) who justified the action, and the justification.</summary>
        public Guid? AgronomistThirdId { get; set; }

        public string AgronomicJustification { get; set; }

        /// <summary>Visibility of an action (IsVisible): 0 hides the action, which is kept.</summary>
        public enum VisibleKindActionDescription : short
        {
            IsVisible = 1
        }

        /// <summary>How a spread fertilizer is buried (PV_System.BurryingMode).</summary>
        public System.Guid? BurryingModeId { get; set; }

        /// <summary>How long after spreading it is buried (PV_System.BurryingDelay).</summary>
        public System.Guid? BurryingDelayId { get; set; }

        public int? ActionOrder { get; set; }

        public int? EfficiencyId { get; set; }

        public decimal? InitialTotalWorkedSurface { get; set; }

        public DateTime? LastModificationDate { get; set; }

        public Guid? LastUserModificationUserId { get; set; }

        public string MotivationComment { get; set; }
    }
}
