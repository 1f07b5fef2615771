/*
 * Forwards reference-point delete, load, add and update requests to a new ReferencePointDalService
 * for each call. It also implements the generic ILoader and IMerger contracts on top of those
 * calls. LoadData turns the filter's ids into a list, loads through LoadReferencePoint and
 * re-wraps the result as a list-typed BusinessResult. MergeData writes a list of points back
 * through UpdateReferencePoints, using the caller's filter and passing no map objects.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Guidance
{
    public class InputReferencePointService : Lanlavik.ServiceModel.ServiceBase, IInputReferencePointService, ILoader<Lanlavik.PV.Common.Guidance.ReferencePoint, ReferencePointFilter>, IMerger<Lanlavik.PV.Common.Guidance.ReferencePoint, ReferencePointFilter>
    {
        #region IInputReferencePointService Members

        /// <summary>
        /// Suppression de points de référence
        /// </summary>
        /// <param name="referencePointIds"></param>
        /// <returns></returns>
        public Lanlavik.Data.BusinessResult DeleteReferencePoint(System.Collections.Generic.List<System.Guid> referencePointIds)
        {
            ReferencePointDalService service = new ReferencePointDalService();
            // The filter is scoped to the sheet information level. This delete call takes only the
            // filter and ids, with no trailing null argument as in the guidance and reference-line
            // deletions.
            return service.DeleteReferencePoints(new ReferencePointFilter() { FilterInfoLevels = PV.Common.BusinessFilter.FilterInfoLevels.Sheet }, referencePointIds);
        }

        public Lanlavik.Data.BusinessResult<PV.Common.Guidance.ReferencePointCollection> LoadReferencePoint(PV.Common.LoadingLevel level, System.Collections.Generic.List<System.Guid> ids, PV.Common.Guidance.ReferencePointFilter filter)
        {
            ReferencePointDalService referencePointService = new ReferencePointDalService();
            return referencePointService.LoadReferencePoints(level, ids, filter);
        }

        public Lanlavik.Data.BusinessResult AddReferencePoint(PV.Common.Guidance.ReferencePointCollection referencePoints, PVMapObjectCollection mapObjects, Guid sheetId)
        {
            ReferencePointDalService referencePointService = new ReferencePointDalService();
            // The final true argument matches the one the guidance and reference-line add calls
            // pass.
            return referencePointService.AddReferencePoints(new ReferencePointFilter(), referencePoints, mapObjects, sheetId, true);
        }

        public Lanlavik.Data.BusinessResult UpdateReferencePoint(PV.Common.Guidance.ReferencePointCollection referencePoints, PVMapObjectCollection mapObjects, Guid sheetId)
        {
            ReferencePointDalService referencePointService = new ReferencePointDalService();
            // The public update uses a new default filter, while MergeData below passes the
            // caller's filter.
            return referencePointService.UpdateReferencePoints(new ReferencePointFilter(), referencePoints, mapObjects, sheetId);
        }

        #endregion

        #region ILoader<ReferencePoint,ReferencePointFilter> Membres

        /// <summary>
        /// Charge une liste de Point de référence
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public BusinessResult<List<ReferencePoint>> LoadData(ReferencePointFilter filter)
        {
            // On charge les Points de référence
            List<Guid> ids = null; ;
            // When Ids is null, null is passed down as the id list. Otherwise the ids are copied
            // into a new List<Guid>, because LoadReferencePoint takes a list.
            if (filter.Ids != null)
            {
                ids = filter.Ids.ToList<Guid>();
            }

            // The filter supplies the loading level and is also passed as the filter itself.
            BusinessResult<ReferencePointCollection> loadResult = LoadReferencePoint(filter.LoadingLevel, ids, filter);
            BusinessResult<List<ReferencePoint>> result = new BusinessResult<List<ReferencePoint>>();
            // Merge carries the load outcome into the list-typed result. The check below then
            // gates the value on that merged status.
            result.Merge(loadResult);

            if (result.IsSuccess)
            {
                // Value is assigned only on success; on failure this method leaves it unset. The
                // assignment needs ReferencePointCollection to be assignable to
                // List<ReferencePoint>.
                result.Value = loadResult.Value;
            }

            //Retour
            return result;
        }
        #endregion

        #region IMerger<ReferencePoint,ReferencePointFilter> Membres

        /// <summary>
        /// Fusionne des points de référence
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public BusinessResult MergeData(List<ReferencePoint> entities, ReferencePointFilter filter)
        {
            //On vérifie si la liste est non vide
            if (entities.IsNullOrEmpty())
            {
                // A null or empty list returns a new BusinessResult at once, without creating a
                // data-access service or calling the data layer.
                return new BusinessResult();
            }

            ReferencePointDalService referencePointService = new ReferencePointDalService();
            // The entities are wrapped in a new ReferencePointCollection and updated with the
            // caller's filter. An empty map-object list and Guid.Empty are passed as the sheet id.
            return referencePointService.UpdateReferencePoints(filter, new ReferencePointCollection(entities), new List<PVMapObject>(), Guid.Empty);
        }
        #endregion
    }
}
