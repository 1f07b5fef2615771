using Lanlavik.PV.Common.Map.Labels;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>The settings of a theme on a sheet, as its setup screen edits them: the labels, and the numeric legend of a variable or numeric theme (null for the others).</summary>
    public class ThemeSettings
    {
        public LabelSettings LabelSettings { get; set; }

        public NumericLegendSettings NumericLegendSettings { get; set; }
    }
}
