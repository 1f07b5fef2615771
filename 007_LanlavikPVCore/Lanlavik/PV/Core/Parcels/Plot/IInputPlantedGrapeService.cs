/*
 * Defines the contract for planted grape records. It covers add, update and delete through
 * PlantedGrapeMapObject lists, loading records or map objects by PlantedGrapeFilter, and copying
 * by id set with CopyToSettings.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Contrat du service InputPlantedGrapeService
    /// </summary>
    public interface IInputPlantedGrapeService
    {
        BusinessResult Add(IList<PlantedGrapeMapObject> addedPlantedGrapesMapObjects);

        BusinessResult Update(IList<PlantedGrapeMapObject> updatedPlantedGrapeMapObjects);

        BusinessResult<List<Common.Parcels.Plot.PlantedGrape>> Load(PlantedGrapeFilter filter);

        /// <summary>
        /// Returns the map object list directly, with no BusinessResult, so failures are not
        /// reported through a result object.
        /// </summary>
        List<PlantedGrapeMapObject> LoadPlantedGrapeMapObjects(PlantedGrapeFilter filter);

        BusinessResult Delete(List<Guid> ids);

        BusinessResult<CopyToResult> CopyPlantedGrape(HashSet<Guid> ids, CopyToSettings copyToSettings);
    }
}
