/*
 * Declares the Znt exclusion zone contract: Load and Delete take the same ExclusionZntZoneFilter,
 * and Add takes ExclusionZntZoneMapObject items, each call returning a BusinessResult.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Znt;

namespace Lanlavik.PV.Core.Map.Znt
{
    /// <summary>
    /// Contrat du service InputExclusionZntZoneService
    /// </summary>
    public interface IInputExclusionZntZoneService
    {
        BusinessResult<List<ExclusionZntZone>> Load(ExclusionZntZoneFilter filter);

        BusinessResult Add(IList<ExclusionZntZoneMapObject> zones);

        BusinessResult Delete(ExclusionZntZoneFilter filter);
    }
}
