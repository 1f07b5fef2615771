using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Default values a new action is initialized with (ActionRule.InitializeActionDefaultValues).</summary>
    public class ActionInitializeDefaultValues
    {
        /// <summary>Operation of the action; the operation's defaults (drench volume, support kind, motivation) are taken only when it is set.</summary>
        public Guid OperationId { get; set; }

        public decimal? DrenchVolumeByHa { get; set; }

        public int SupportKindId { get; set; }

        public Guid? MotivationId { get; set; }

        public DateTime? StartingDate { get; set; }

        /// <summary>Value of <see cref="ActionStatuses"/>.</summary>
        public int StatusId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid? AdviceId { get; set; }

        /// <summary>The action gets a Spanish field-notebook record.</summary>
        public bool HasCuadernoData { get; set; }
    }
}
