/*
 * Forwards reference-line delete, load, add and update requests to a new ReferenceLineDalService
 * created for each call. Each method returns that service's BusinessResult unchanged and keeps no
 * state between calls.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Guidance
{
    public class InputReferenceLineService : Lanlavik.ServiceModel.ServiceBase, IInputReferenceLineService
    {
        #region IInputReferenceLineService Members

        public Lanlavik.Data.BusinessResult DeleteReferenceLine(System.Collections.Generic.List<System.Guid> referenceLineIds)
        {
            ReferenceLineDalService guidanceService = new ReferenceLineDalService();
            // The delete mode ReferenceLineIds selects lines by the given ids, and null fills the
            // argument before them. The filter is built here at the sheet information level.
            return guidanceService.DeleteReferenceLines(new ReferenceLineFilter() { FilterInfoLevels = PV.Common.BusinessFilter.FilterInfoLevels.Sheet }, null, referenceLineIds, DeleteReferenceLinesMode.ReferenceLineIds, null);
        }

        public Lanlavik.Data.BusinessResult<PV.Common.Guidance.ReferenceLineCollection> LoadReferenceLine(PV.Common.LoadingLevel level, System.Collections.Generic.List<System.Guid> ids, PV.Common.Guidance.ReferenceLineFilter filter)
        {
            ReferenceLineDalService referenceLineService = new ReferenceLineDalService();
            // Level, ids and filter come from the caller unchanged; no default filter is built for
            // loading.
            return referenceLineService.LoadReferenceLines(level, ids, filter);
        }


        public Lanlavik.Data.BusinessResult AddReferenceLine(PV.Common.Guidance.ReferenceLineCollection referenceLines, PV.Common.Map.PVMapObjectCollection mapObjects, Guid sheetId)
        {
            ReferenceLineDalService referenceLineService = new ReferenceLineDalService();
            // Adding always passes true for the flag after sheetId; the update call below has no
            // such flag.
            return referenceLineService.AddReferenceLines(new ReferenceLineFilter(), referenceLines, mapObjects, sheetId, true, null);
        }

        public Lanlavik.Data.BusinessResult UpdateReferenceLine(PV.Common.Guidance.ReferenceLineCollection referenceLines, PV.Common.Map.PVMapObjectCollection mapObjects, Guid sheetId)
        {
            ReferenceLineDalService referenceLineService = new ReferenceLineDalService();
            return referenceLineService.UpdateReferenceLines(new ReferenceLineFilter(), referenceLines, mapObjects, sheetId);
        }

        #endregion


       

    }
}
