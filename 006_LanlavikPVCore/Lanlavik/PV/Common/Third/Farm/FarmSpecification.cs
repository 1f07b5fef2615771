using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A specification (contract) a farm follows.</summary>
    public class FarmSpecification
    {
        public Guid SpecificationId { get; set; }

        public string ContractNumber { get; set; }
    }
}
