using System;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>Filter of the loader of an action's totals per third.</summary>
    public class ActionTotalThirdFilter
    {
        public Guid? ActionId { get; set; }

        /// <summary>Block of the plots totalled when IsBlockNumberFilter is set; empty selects the plots with no block.</summary>
        public string BlockNumber { get; set; }

        public bool IsBlockNumberFilter { get; set; }
    }
}
