using System;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>What an operation lookup loads with the operations: their thirds, equipment and supply kinds.</summary>
    [Flags]
    public enum OperationInfoLevel
    {
        None = 0,
        Third = 1,
        Equipment = 2,
        SupplyKind = 4
    }
}
