using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A specification (specification sheet, contract) a plot follows.</summary>
    public class PlotSpecification
    {
        public Guid PlotId { get; set; }

        public Guid SpecificationId { get; set; }

        /// <summary>Number of the contract; at most 20 characters.</summary>
        public string ContractNumber { get; set; }

        /// <summary>Whether the specification has a fertilisation ceiling.</summary>
        public bool HasFertiCeiling { get; set; }
    }
}
