/*
 * Declares the SP exclusion zone contract: Load and Delete select through an
 * ExclusionSPZoneFilter, while Add and Update take ExclusionSPZoneMapObject lists.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service InputExclusionSPZoneService
    /// </summary>
    public interface IInputExclusionSPZoneService
    {
        BusinessResult<List<ExclusionSPZone>> Load(ExclusionSPZoneFilter filter);

        BusinessResult Add(IList<ExclusionSPZoneMapObject> zones);

        BusinessResult Update(IList<ExclusionSPZoneMapObject> zones);

        BusinessResult Delete(ExclusionSPZoneFilter filter);

        /// <summary>
        /// Batch overload: added and updated objects plus the ids of zones to delete, in one call.
        /// </summary>
        BusinessResult Update(IList<ExclusionSPZoneMapObject> added, IList<ExclusionSPZoneMapObject> updated, IList<Guid> deleted);
    }
}
