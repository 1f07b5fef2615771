using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class UnitVisibilityCollection : List<UnitVisibility>
    {
    }
}
