/*
 * Declares the spreading unit contract: Load and Count select through a SpreadingUnitFilter, Add
 * and Update take map object lists, and Delete takes ids directly rather than a filter.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service InputSpreadingUnitService
    /// </summary>
    public interface IInputSpreadingUnitService
    {
        BusinessResult<SpreadingUnitCollection> Load(SpreadingUnitFilter filter);

        BusinessResult Add(IList<SpreadingUnitMapObject> spreadingUnitsMapObjects);

        BusinessResult Update(IList<SpreadingUnitMapObject> spreadingUnitsMapObjects);

        /// <summary>
        /// Takes one GroupedSpreadingUnit for the whole set of selected ids, which a HashSet keeps
        /// unique.
        /// </summary>
        BusinessResult UpdateWithGroupedSpreadingUnit(HashSet<Guid> selectedIds, GroupedSpreadingUnit groupedSpreadingUnit);

        BusinessResult Delete(IList<Guid> ids);

        /// <summary>
        /// Takes no argument and returns an integer threshold inside a BusinessResult.
        /// </summary>
        BusinessResult<int> GetInputThreshold();

        BusinessResult<int> Count(SpreadingUnitFilter filter);

        BusinessResult UpdateSpeSurface(IList<SpreadingTargetSPESurface> surfaces);

        /// <summary>
        /// Takes the ids to change and a Matrix2Dd.
        /// </summary>
        BusinessResult TransformGeometries(IList<Guid> ids, IC.Common.Matrix2Dd m);

        BusinessResult<CopyToResult> CopySpreadingUnits(HashSet<Guid> ids, CopyToSettings copyToSettings);
    }
}
