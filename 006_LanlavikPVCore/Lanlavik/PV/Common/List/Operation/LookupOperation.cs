using System;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>An operation as listed in lookups.</summary>
    public class LookupOperation
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        /// <summary>Value of <see cref="OperationKinds"/>.</summary>
        public int OperationKindId { get; set; }

        /// <summary>Whether the operation is a post-harvest treatment.</summary>
        public bool IsPostTreatment { get; set; }

        public OperationSupplyKindCollection OperationSupplyKinds { get; set; }
    }
}
