using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Kinds of farm labor.</summary>
    public class FarmLaborKindCollection : List<FarmLaborKind>
    {
    }
}
