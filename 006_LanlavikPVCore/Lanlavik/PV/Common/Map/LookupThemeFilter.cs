using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Filter of the legend themes: those of a sheet kind.</summary>
    public class LookupThemeFilter : LookupFilterBase<Guid>
    {
        public Guid SheetBusinessKindId { get; set; }
    }
}
