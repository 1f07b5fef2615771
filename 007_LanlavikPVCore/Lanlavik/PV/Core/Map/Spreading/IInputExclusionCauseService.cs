/*
 * Declares the exclusion cause contract, which also inherits ILoader and IMerger for
 * ExclusionCause with ExclusionCauseFilter. Count, Load and Delete select through that filter. Add
 * and Update take map objects, and a batch Update takes added, updated and deleted items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service InputExclusionCauseService
    /// </summary>
    public interface IInputExclusionCauseService : ILoader<ExclusionCause, ExclusionCauseFilter>, IMerger<ExclusionCause, ExclusionCauseFilter>
    {
        BusinessResult<int> Count(ExclusionCauseFilter filter);

        BusinessResult<List<ExclusionCause>> Load(ExclusionCauseFilter filter);

        BusinessResult Add(IList<ExclusionCauseMapObject> causes);

        /// <summary>
        /// Add variant that also reports, through two out integers, how many causes were added and
        /// how many were updated.
        /// </summary>
        BusinessResult AddFromSecondaryObjectCopying(IList<ExclusionCauseMapObject> causes, out int nbAdded, out int nbUpdated);

        BusinessResult Update(IList<ExclusionCauseMapObject> causes);

        BusinessResult Update(IList<ExclusionCauseMapObject> added, IList<ExclusionCauseMapObject> updated, IList<Guid> deleted);

        BusinessResult Delete(ExclusionCauseFilter filter);

        /// <summary>
        /// Ids come as a HashSet, so none repeats.
        /// </summary>
        BusinessResult<CopyToResult> CopyExclusionCauses(HashSet<Guid> ids, CopyToSettings copyToSettings);
    }
}
