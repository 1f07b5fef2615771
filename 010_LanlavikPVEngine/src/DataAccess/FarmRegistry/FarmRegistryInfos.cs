/*
 * Plain containers that FarmRegistryDal fills from its queries and then reads back to build the
 * printout table.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.DataAccess.FarmRegistry
{
    public class FarmRegistryInfos
    {
        /// <summary>
        /// Each of the three lists is null, not empty, when its query was skipped or returned no
        /// rows.
        /// </summary>
        public List<MainPlotInfos> MainPlotInfos { get; set; }

        public List<PreviousPlotInfos> PreviousPlotInfos { get; set; }

        public List<SecondaryPlotInfos> SecondaryPlotInfos { get; set; }

        /// <summary>
        /// The three next-crop values stay null when no following plot was found.
        /// </summary>
        public DateTime? NextPlotImplantationDate { get; set; }

        public DateTime? NextPlotHarvestDate { get; set; }

        public string NextCropName { get; set; }
    }

    /// <summary>
    /// For each entry, FarmRegistryDal sets either ActionDate or HarvestDate, depending on whether
    /// the operation is a harvest; the other one stays null.
    /// </summary>
    public class MainPlotInfos
    {
        public DateTime? ActionDate { get; set; }

        public string OperationName { get; set; }

        public DateTime? HarvestDate { get; set; }
    }

    public class PreviousPlotInfos
    {
        public string CropName { get; set; }

        public DateTime? ActionDate { get; set; }

        public string OperationName { get; set; }

        public DateTime? HarvestDate { get; set; }
    }

    public class SecondaryPlotInfos
    {
        public DateTime? ActionDate { get; set; }

        public string OperationName { get; set; }

        public DateTime? HarvestDate { get; set; }

        public string CropName { get; set; }
    }
}
