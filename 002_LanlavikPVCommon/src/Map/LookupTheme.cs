using System;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>A theme of the map as the lookups list it: its concept, theme and kind, its sheet kind and the right it needs.</summary>
    public class LookupTheme
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Concept Concept { get; set; }

        public Theme Theme { get; set; }

        public ThemeKind ThemeKind { get; set; }

        public Guid SheetBusinessKindId { get; set; }

        public int? ComputedRightId { get; set; }
    }
}
