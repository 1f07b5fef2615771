using System;
using System.Collections.Generic;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Mobility.Json;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Convert Soil Kind with extra region level 2.
    /// </summary>
    public sealed class SyncSoilKindConverter
    {
        /// <summary>
        /// Gets list of Soil Kind
        /// </summary>
        public List<Common.List.SoilKind.SoilKind> AddedSoilKinds { get; set; }

        /// <summary>
        /// Gets list of Json Soil Kind
        /// </summary>
        public List<JsonSoilKind> JsonSoilKinds { get; } = new List<JsonSoilKind>();

        /// <summary>
        /// Gets list of Json Soil Kind Region
        /// </summary>
        public List<JsonSoilKindRegion> JsonSoilKindRegions { get; } = new List<JsonSoilKindRegion>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncSoilKindConverter"/> class.
        /// </summary>
        /// <param name="addedSoilKinds">The added soil kinds.</param>
        public SyncSoilKindConverter(List<Common.List.SoilKind.SoilKind> addedSoilKinds)
        {
            AddedSoilKinds = addedSoilKinds;
        }

        /// <summary>
        /// Converts this instance.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void Convert()
        {
            if (AddedSoilKinds == null)
            {
                // A null list is rejected here, but a null SoilKindRegionLevels2 on an item is not
                // checked and would throw in the loop.
                throw new ArgumentNullException();
            }

            foreach (Common.List.SoilKind.SoilKind soilKind in AddedSoilKinds)
            {
                JsonSoilKinds.Add(new JsonSoilKind { Id = soilKind.Id.ToString("B") });
                foreach (RegionLevel2 regionLevel2 in soilKind.SoilKindRegionLevels2)
                {
                    // Each soil kind gives one region entry per level-2 region; a soil kind with
                    // no regions gives none. The Id uses the "B" format, with braces, for example
                    // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}".
                    JsonSoilKindRegions.Add(new JsonSoilKindRegion(soilKind.Id.ToString("B"), regionLevel2.Code));
                }
            }
        }
    }
}
