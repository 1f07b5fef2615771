namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>Label of a map object: its text and position (null when it has none).</summary>
    public class LabelMapDescription
    {
        public string LabelContent { get; set; }

        public LabelPosition LabelPosition { get; set; }
    }
}
