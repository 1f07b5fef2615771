using System;

namespace Lanlavik.PV.Common.Economic.Operation
{
    /// <summary>Key of an operation price: the operation and the farm group.</summary>
    public readonly record struct OperationPriceKey(Guid OperationId, Guid FarmGroupId)
    {
    }
}
