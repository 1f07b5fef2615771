using System.Drawing;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>How the labels of a sheet are written (PV.LabelAspect): font, size, colours, weight and opacity.</summary>
    public class LabelAspect
    {
        public LabelFont FontName { get; set; }

        public int FontSize { get; set; }

        public Color FontColor { get; set; }

        public bool IsBold { get; set; }

        public double Opacity { get; set; }

        public Color BackGroundColor { get; set; }

        /// <summary>A copy of the label aspect, to edit apart.</summary>
        public LabelAspect Clone()
        {
            return (LabelAspect)MemberwiseClone();
        }
    }
}
