using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>A kind of supply an operation uses (a SupplyKinds value).</summary>
    public class OperationSupplyKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
