/*
 * Assigns each planted-grape area a legend aspect and label from its naming, looked up in Namings
 * by the optional NamingId. GetAspectId tests in order: no naming id gives the default aspect, an
 * empty map object id gives Guid.Empty, and a found naming supplies its aspect id unless that is
 * Guid.Empty. GetLabel shows the naming's name or a localized no-naming text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Plot
{
    public class NamingPlantedGrapeLegendMaker : PlantedGrapeLegendMaker
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the naming types.
        /// </summary>
        /// <value>The naming types.</value>
        public Dictionary<Guid, LookupNaming> Namings { get; set; }
        #endregion

        protected override Guid GetAspectId(PlantedGrapeView inputItem)
        {
            if (!inputItem.NamingId.HasValue)
                return DefaultAspectId;

            // Guid.Empty here differs from the default aspect returned for a missing naming id, so
            // the order of these two checks decides what an item lacking both gets.
            if (GuidHelper.IsNullOrEmpty(inputItem.MapObjectId))
                return Guid.Empty;

            LookupNaming naming = null;

            if (inputItem.NamingId.HasValue)
            {
                Namings.TryGetValue(inputItem.NamingId.Value, out naming);
            }

            if (naming != null && !GuidHelper.IsEqual(naming.Aspect.Id, Guid.Empty))
                return naming.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlantedGrapeView inputItem)
        {
            if (!inputItem.NamingId.HasValue)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.WithoutNaming");

            LookupNaming naming = null;

            if (inputItem.NamingId.HasValue)
            {
                Namings.TryGetValue(inputItem.NamingId.Value, out naming);
            }

            if (naming == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.WithoutNaming");

            return naming.Name;
        }
    }
}
