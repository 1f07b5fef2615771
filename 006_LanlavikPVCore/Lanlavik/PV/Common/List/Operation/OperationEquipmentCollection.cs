using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>The equipments of an operation.</summary>
    public class OperationEquipmentCollection : List<OperationEquipment>
    {
    }
}
