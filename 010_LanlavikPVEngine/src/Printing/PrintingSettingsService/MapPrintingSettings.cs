using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of a map document (PV.MapPrintingSettings): scale, page, resolution, the header lines
    /// printed and the sheets whose legend is printed; a null ThirdId for the settings of the domain.
    /// </summary>
    public class MapPrintingSettings : SettingsBase
    {
        /// <summary>Id of the map document (DocumentTaskPVId).</summary>
        public Guid DocumentId { get; set; }

        public Guid? ThirdId { get; set; }

        public ScaleKind ScaleKind { get; set; }

        public double Scale { get; set; }

        public PageDimensions PageDimension { get; set; }

        public PageOrientations PageOrientation { get; set; }

        public Resolutions Resolution { get; set; }

        public bool HasTitle { get; set; }

        public string Title { get; set; }

        public bool HasSubtitle { get; set; }

        public string Subtitle { get; set; }

        public bool HasTechnician { get; set; }

        public string Technician { get; set; }

        public bool HasHarvestYear { get; set; }

        public bool HasPaging { get; set; }

        public bool HasPrintingDate { get; set; }

        public bool HasLegends { get; set; }

        public bool HasPlotTotalisation { get; set; }

        /// <summary>Sheets whose legend is printed.</summary>
        public List<Guid> SheetLegendIds { get; set; }
    }
}
