using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>A kind of supply an operation uses (a SupplyKinds value).</summary>
    public class OperationSupplyKind
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>A copy of the kind, for another operation to hold.</summary>
        public OperationSupplyKind Clone() => (OperationSupplyKind)MemberwiseClone();
    }
}
