using System;

namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>An action whose harvest year is not the one of its plot: the action, its plot and farm group, their years.</summary>
    public class ActionOnError
    {
        public Guid ActionId { get; set; }

        public int DomainId { get; set; }

        public string FarmGroupName { get; set; }

        /// <summary>Year of the action's harvest year.</summary>
        public int ActionYearId { get; set; }

        public string OperationName { get; set; }

        public string PlotName { get; set; }

        /// <summary>Year of the plot's harvest year.</summary>
        public int PlotYearId { get; set; }

        public DateTime StartingDate { get; set; }
    }
}
