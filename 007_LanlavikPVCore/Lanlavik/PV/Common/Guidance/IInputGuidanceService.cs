/*
 * Declares load, add, update and delete operations for guidances and free guidances, each
 * returning a BusinessResult. Both load methods take a LoadingLevel, a list of ids and a
 * GuidanceFilter. Add and update pass the entity collection together with three Guid-keyed
 * dictionaries: guidance geometries, reference line map objects and guidance point map objects.
 * They also pass the Guid of the sheet. DeleteGuidance works on ids alone.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>
    /// Contract of the input service of the guidances and free guidances.
    /// </summary>
    public interface IInputGuidanceService
    {
        /// <summary>
        /// Takes only ids and returns a non-generic BusinessResult, so no entities come back from a
        /// delete.
        /// </summary>
        Lanlavik.Data.BusinessResult DeleteGuidance(List<Guid> guidanceIds);

        /// <summary>
        /// Wraps a GuidanceCollection in the generic BusinessResult, loaded at the requested
        /// LoadingLevel from the ids and filter given.
        /// </summary>
        Lanlavik.Data.BusinessResult<GuidanceCollection> LoadGuidance(LoadingLevel level, List<Guid> ids, GuidanceFilter filter);

        /// <summary>
        /// Has the same shape as LoadGuidance but yields a FreeGuidanceCollection, and it still
        /// takes a GuidanceFilter rather than a filter type of its own.
        /// </summary>
        Lanlavik.Data.BusinessResult<FreeGuidanceCollection> LoadFreeGuidance(LoadingLevel level, List<Guid> ids, GuidanceFilter filter);

        /// <summary>
        /// Each dictionary is keyed by Guid, so it can hold at most one geometry entry per key, and
        /// the sheetId travels with every add and update.
        /// </summary>
        Lanlavik.Data.BusinessResult AddGuidance(GuidanceCollection guidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId);

        /// <summary>
        /// Matches the previous overload plus an addMapObjects flag; AddFreeGuidance has no
        /// overload with that flag.
        /// </summary>
        Lanlavik.Data.BusinessResult AddGuidance(GuidanceCollection guidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId, bool addMapObjects);

        /// <summary>
        /// The free guidance counterpart of AddGuidance, taking the same three Guid-keyed geometry
        /// dictionaries and the sheet id.
        /// </summary>
        Lanlavik.Data.BusinessResult AddFreeGuidance(FreeGuidanceCollection freeGuidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId);

        /// <summary>
        /// Takes the same arguments as the five-parameter AddGuidance, so a caller sends the
        /// geometries again along with the updated guidances.
        /// </summary>
        Lanlavik.Data.BusinessResult UpdateGuidance(GuidanceCollection guidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId);

        /// <summary>
        /// The free guidance update, with the same parameters as AddFreeGuidance.
        /// </summary>
        Lanlavik.Data.BusinessResult UpdateFreeGuidance(FreeGuidanceCollection freeGuidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId);
    }
}
