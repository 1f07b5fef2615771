using System;

namespace Lanlavik.PV.Common.Map.Config.SheetCategory
{
    /// <summary>A category of sheets as the lookups list it.</summary>
    public class LookupSheetCategory
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
