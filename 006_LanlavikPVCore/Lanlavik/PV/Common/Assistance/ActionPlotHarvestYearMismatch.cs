using System.Collections.Generic;

namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>The assistance action listing the actions whose harvest year differs from their plot's.</summary>
    public class ActionPlotHarvestYearMismatch
    {
        public List<ActionOnError> ActionsOnError { get; set; } = new List<ActionOnError>();
    }
}
