/*
 * Exposes guidance and free-guidance operations as a service by forwarding each call to a
 * data-access service: GuidanceDalService handles guidances and FreeGuidanceDalService handles
 * free guidances. Each method creates a new data-access instance for that call, so the methods
 * keep no state between calls. Each method returns the data-access BusinessResult unchanged. Add
 * and update calls take the collection together with three geometry dictionaries keyed by Guid and
 * the sheet id, and pass them through in the same order.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Guidance
{
    public class InputGuidanceService : Lanlavik.ServiceModel.ServiceBase, IInputGuidanceService
    {
      
        #region IInputGuidanceService Members

        /// <summary>
        /// The caller supplies only the ids; the method builds the filter itself, scoped to the
        /// sheet information level.
        /// </summary>
        public Lanlavik.Data.BusinessResult DeleteGuidance(System.Collections.Generic.List<System.Guid> guidanceIds)
        {
            GuidanceDalService service = new GuidanceDalService();
            return service.DeleteGuidances(new GuidanceFilter() { FilterInfoLevels = PV.Common.BusinessFilter.FilterInfoLevels.Sheet }, guidanceIds, null);
        }

        public Lanlavik.Data.BusinessResult<PV.Common.Guidance.GuidanceCollection> LoadGuidance(PV.Common.LoadingLevel level, System.Collections.Generic.List<System.Guid> ids, PV.Common.Guidance.GuidanceFilter filter)
        {
            // Loading calls a static method on GuidanceDalService, whereas the other members here
            // create an instance first. The caller's level, ids and filter are passed through
            // untouched.
            return GuidanceDalService.LoadGuidances(level, ids, filter);
        }

        public Lanlavik.Data.BusinessResult<FreeGuidanceCollection> LoadFreeGuidance(LoadingLevel level, List<Guid> ids, GuidanceFilter filter)
        {
            // Unlike the guidance calls, the free-guidance load takes the filter through an
            // instance and adds a trailing null argument.
            FreeGuidanceDalService service = new FreeGuidanceDalService();
            return service.LoadFreeGuidances(level, ids, filter, null);
        }


        /// <summary>
        /// This overload always passes true for the flag that the next overload exposes as
        /// addMapObjects, so it behaves like calling that overload with true.
        /// </summary>
        public Lanlavik.Data.BusinessResult AddGuidance(PV.Common.Guidance.GuidanceCollection guidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId)
        {
            GuidanceDalService guidanceService = new GuidanceDalService();
            // A new default GuidanceFilter is used here rather than a caller-supplied one, so
            // callers cannot change filtering on add.
            return guidanceService.AddGuidances(new GuidanceFilter(), guidances, guidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId, true, null);
        }

        /// <summary>
        /// Use this overload when the caller must choose whether map objects are added along with
        /// the guidances.
        /// </summary>
        public Lanlavik.Data.BusinessResult AddGuidance(PV.Common.Guidance.GuidanceCollection guidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId, bool addMapObjects)
        {
            GuidanceDalService guidanceService = new GuidanceDalService();
            return guidanceService.AddGuidances(new GuidanceFilter(), guidances, guidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId, addMapObjects, null);
        }

        public Lanlavik.Data.BusinessResult AddFreeGuidance(FreeGuidanceCollection freeGuidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId)
        {
            FreeGuidanceDalService service = new FreeGuidanceDalService();
            // The free-guidance add has no map-object flag and no trailing null argument, unlike
            // AddGuidances.
            return service.AddFreeGuidances(new GuidanceFilter(), freeGuidances, guidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId);
        }

        public Lanlavik.Data.BusinessResult UpdateGuidance(PV.Common.Guidance.GuidanceCollection guidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId)
        {
            GuidanceDalService guidanceService = new GuidanceDalService();
            // Update takes the same geometry dictionaries as add but has no map-object flag.
            return guidanceService.UpdateGuidances(new GuidanceFilter(), guidances, guidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId, null);
        }

        public Lanlavik.Data.BusinessResult UpdateFreeGuidance(FreeGuidanceCollection freeGuidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId)
        {
            FreeGuidanceDalService service = new FreeGuidanceDalService();
            // The free-guidance update also uses a new default GuidanceFilter and passes the sheet
            // id unchanged.
            return service.UpdateFreeGuidances(new GuidanceFilter(), freeGuidances, guidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId);
        }

        #endregion

    }
}
