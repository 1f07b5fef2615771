using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.Config
{
    /// <summary>Orders sheets by name, as the user reads them (current culture, case ignored; no name first).</summary>
    public class SheetNameComparer : IComparer<LookupSheet>
    {
        public int Compare(LookupSheet x, LookupSheet y)
        {
            return string.Compare(x?.Name, y?.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
