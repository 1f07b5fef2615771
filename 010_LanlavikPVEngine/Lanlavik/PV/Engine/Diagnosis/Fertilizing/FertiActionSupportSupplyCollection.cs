using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    public class FertiActionSupportSupplyCollection : List<FertiActionSupportSupply>
    {
    }
}
