using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Fertilization methods already looked up, one per set of <see cref="FertiMainFormulaParameters"/>.</summary>
    public class FertiMethodCollection : List<FertiMethod>
    {
    }
}
