namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>The label settings of a sheet: what the labels show and how they are drawn.</summary>
    public class LabelSettings
    {
        public LabelDescription LabelDescription { get; set; }

        public LabelAspect LabelAspect { get; set; }
    }
}
