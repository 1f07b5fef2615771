using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>Spanish field-notebook (cuaderno) data of an action: the good practices followed.</summary>
    public class CuadernoAction
    {
        public List<short> GoodPracticeIds { get; set; }
    }
}
