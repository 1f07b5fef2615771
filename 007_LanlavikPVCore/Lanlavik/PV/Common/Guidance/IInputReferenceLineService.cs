/*
 * Declares delete, load, add and update for reference lines, each returning a BusinessResult.
 * Unlike the guidance contract, add and update take one flat PVMapObjectCollection rather than
 * Guid-keyed dictionaries, together with the sheet Guid.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>
    /// Contract of the input service of the reference lines.
    /// </summary>
    public interface IInputReferenceLineService
    {
        Lanlavik.Data.BusinessResult DeleteReferenceLine(List<Guid> referenceLineIds);

        Lanlavik.Data.BusinessResult<ReferenceLineCollection> LoadReferenceLine(LoadingLevel level, List<Guid> ids, ReferenceLineFilter filter);

        Lanlavik.Data.BusinessResult AddReferenceLine(ReferenceLineCollection referenceLines, PVMapObjectCollection mapObjects, Guid sheetId);

        Lanlavik.Data.BusinessResult UpdateReferenceLine(ReferenceLineCollection referenceLines, PVMapObjectCollection mapObjects, Guid sheetId);
    }
}
