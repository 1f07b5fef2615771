/*
 * Declares the exclusion zone contract: Load and Delete select through an ExclusionZoneFilter, and
 * Add and Update take ExclusionZoneMapObject lists.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service InputExclusionZoneService
    /// </summary>
    public interface IInputExclusionZoneService
    {
        BusinessResult<List<ExclusionZone>> Load(ExclusionZoneFilter filter);

        BusinessResult Add(IList<ExclusionZoneMapObject> zones);

        BusinessResult Update(IList<ExclusionZoneMapObject> zones);

        BusinessResult Delete(ExclusionZoneFilter filter);

        /// <summary>
        /// Batch overload taking added objects, updated objects and deleted ids together, so one
        /// call carries all three kinds of change.
        /// </summary>
        BusinessResult Update(IList<ExclusionZoneMapObject> added, IList<ExclusionZoneMapObject> updated, IList<Guid> deleted);
    }
}
