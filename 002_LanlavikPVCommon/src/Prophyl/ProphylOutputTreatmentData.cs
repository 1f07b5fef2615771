/*
 * A plain export record with no logic. Value-type members such as PlotId, Surface, TotalSurface
 * and InputComplete always hold a value, while the nullable codes and HarvestDate may be absent.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>The data of one plot sent to Prophyl: farm, crop, harvest and treatments.</summary>
    public class ProphylOutputTreatmentData
    {
        public string SoftwareCode { get; set; }

        public string YearId { get; set; }

        public string Siret { get; set; }

        public string Pacage { get; set; }

        public string CityCode { get; set; }

        public int? IsletCode { get; set; }

        public int? PlotPacCode { get; set; }

        public Guid PlotId { get; set; }

        public decimal Surface { get; set; }

        public decimal TotalSurface { get; set; }

        public string CropCode { get; set; }

        public string CropMode { get; set; }

        public string DrivingCode { get; set; }

        public DateTime? HarvestDate { get; set; }

        public bool InputComplete { get; set; }

        /// <summary>
        /// Treatments has no initialiser and starts null, so code that adds treatments has to
        /// create the list first.
        /// </summary>
        public List<ProphylTreatment> Treatments { get; set; }
    }
}
