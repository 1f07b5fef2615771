using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>The thirds of an operation.</summary>
    public class OperationThirdCollection : List<OperationThird>
    {
    }
}
