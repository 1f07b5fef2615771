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
    }
}
