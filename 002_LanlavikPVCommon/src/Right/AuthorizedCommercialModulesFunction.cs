using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>The function telling the commercial modules the licence allows.</summary>
    public class AuthorizedCommercialModulesFunction : FunctionPV
    {
        public CommercialModuleKinds Modules { get; set; }
    }
}
