using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Naming
{
    /// <summary>Filter of the namings.</summary>
    public class NamingFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
