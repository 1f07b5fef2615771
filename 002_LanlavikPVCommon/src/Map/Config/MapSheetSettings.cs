using System;
using System.ComponentModel;
using Lanlavik.PV.Common.Map.Labels;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>Settings of a sheet of the map for a third (PV.MapSheetSettings): visibility, theme, sort, widths, opacity and label aspect.</summary>
    public class MapSheetSettings
    {
        public Guid Id { get; set; }

        public Guid MapCategorySheetId { get; set; }

        public bool IsVisible { get; set; }

        public bool IsActivated { get; set; }

        public AspectDisplayKind AspectDisplayKind { get; set; }

        /// <summary>Variable of the theme; empty when the sheet has none.</summary>
        public Guid ThemeVariableId { get; set; }

        public string SortVariable { get; set; }

        public ListSortDirection SortDirection { get; set; }

        /// <summary>Width of the theme values (PV.MapSheetSettings.ThemeValueWidth).</summary>
        public double SurfaceWidth { get; set; }

        public double Opacity { get; set; }

        public bool IsGraphEnable { get; set; }

        public LabelAspect LabelAspect { get; set; }

        /// <summary>Charts of the legend (PV.MapSheetLegendGraphSettings); null when the sheet has none.</summary>
        public System.Collections.Generic.List<LegendChart> LegendGraphSettings { get; set; }
    }
}
