using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>The kinds of supply of an operation.</summary>
    public class OperationSupplyKindCollection : List<OperationSupplyKind>
    {
    }
}
