using System;
using System.Drawing;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Engine.Printing.Map
{
    /// <summary>
    /// A map report layout as its template describes it: page orientation and size, whether it holds the legends,
    /// and the size of its map image.
    /// </summary>
    public class Report
    {
        public Guid Id { get; set; }

        public PageOrientations PageOrientation { get; set; }

        public PageDimensions PageDimension { get; set; }

        public bool HasLegends { get; set; }

        /// <summary>Size in pixels of the map image element of the layout (empty when it has none).</summary>
        public Size ImagePaperSize { get; set; }
    }
}
