/*
 * Declares two usage queries over varieties. One maps each checked id to a bool, and the other
 * maps Guids to lists of Guids for the given farm groups.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.List;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Contrat du service VarietyService
    /// </summary>
    public interface IVarietyService
    {
        BusinessResult<Dictionary<Guid, bool>> IsUsed(IEnumerable<Guid> idsToCheck);

        BusinessResult<Dictionary<Guid, List<Guid>>> GetUsedVarietiesInPlots(IList<Guid> farmGroupIds);
    }
}
