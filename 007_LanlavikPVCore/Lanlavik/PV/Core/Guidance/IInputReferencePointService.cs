/*
 * Declares reference point operations and inherits the generic ILoader and IMerger contracts for
 * ReferencePoint with ReferencePointFilter. Add and update take the points together with a
 * PVMapObjectCollection and a sheet Guid, so the map objects travel with the points in one call.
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
    /// <summary>
    /// Contrat du service InputReferencePointService
    /// </summary>
    public interface IInputReferencePointService : ILoader<ReferencePoint, ReferencePointFilter>, IMerger<ReferencePoint, ReferencePointFilter>
    {
        Lanlavik.Data.BusinessResult DeleteReferencePoint(System.Collections.Generic.List<System.Guid> referencePointIds);

        /// <summary>
        /// Takes a LoadingLevel, an id list and a filter together in one call.
        /// </summary>
        Lanlavik.Data.BusinessResult<PV.Common.Guidance.ReferencePointCollection> LoadReferencePoint(PV.Common.LoadingLevel level, System.Collections.Generic.List<System.Guid> ids, PV.Common.Guidance.ReferencePointFilter filter);

        Lanlavik.Data.BusinessResult AddReferencePoint(PV.Common.Guidance.ReferencePointCollection referencePoints, PVMapObjectCollection mapObjects, Guid sheetId);

        Lanlavik.Data.BusinessResult UpdateReferencePoint(PV.Common.Guidance.ReferencePointCollection referencePoints, PVMapObjectCollection mapObjects, Guid sheetId);
    }
}
