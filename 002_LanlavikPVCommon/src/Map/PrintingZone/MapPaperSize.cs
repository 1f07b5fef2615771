using System.Drawing;

namespace Lanlavik.PV.Common.Map.PrintingZone
{
    /// <summary>A paper size the map can be printed on (the image size of a map report) and its printing format.</summary>
    public class MapPaperSize
    {
        public Size Size { get; set; }

        public PredefinedPrintingFormats PrintingFormat { get; set; }
    }
}
