using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Rootstock
{
    /// <summary>Filter of the rootstocks.</summary>
    public class RootstockFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
