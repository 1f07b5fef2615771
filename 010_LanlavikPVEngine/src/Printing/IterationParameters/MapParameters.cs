using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// The additional parameters of a map print (DocumentParametersBase.AdditionalParameters): the map, its sheets
    /// and how it is framed, the page wanted and the header lines printed.
    /// </summary>
    public class MapParameters : IMapParameters
    {
        public MapKind MapKind { get; set; }

        public Guid ActiveSheetId { get; set; }

        public List<Sheet> Sheets { get; set; }

        public MapViewSettings ViewSettings { get; set; }

        public PageDimensions PageDimension { get; set; }

        public PageOrientations PageOrientation { get; set; }

        public bool HasLegends { get; set; }

        /// <summary>Title printed (empty when none).</summary>
        public string Title { get; set; }

        /// <summary>Subtitle printed (empty when none).</summary>
        public string Subtitle { get; set; }

        /// <summary>Technician printed (empty when none).</summary>
        public string Technician { get; set; }

        public bool HasPaging { get; set; }

        public bool HasHarvestYear { get; set; }

        public bool HasPrintingDate { get; set; }
    }
}
