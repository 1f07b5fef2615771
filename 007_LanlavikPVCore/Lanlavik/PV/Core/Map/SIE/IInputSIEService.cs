/*
 * Declares the SIE contract: Load and Delete select through an SIEFilter, and Add and Update take
 * SIEMapObject lists. Copies go either from a set of ids under CopyToSettings or between harvest
 * years of one farm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.SIE
{
    /// <summary>
    /// Contrat du service InputSIEService
    /// </summary>
    public interface IInputSIEService
    {
        BusinessResult<SIECollection> Load(SIEFilter filter);

        BusinessResult Add(IList<SIEMapObject> sieList);

        BusinessResult Update(IList<SIEMapObject> sieList);

        BusinessResult Delete(SIEFilter filter);

        /// <summary>
        /// Batch overload carrying added objects, updated objects and the ids to delete in one
        /// call.
        /// </summary>
        BusinessResult Update(IList<SIEMapObject> added, IList<SIEMapObject> updated, IList<Guid> deleted);

        BusinessResult<CopyToResult> CopySIE(HashSet<Guid> ids, CopyToSettings copyToSettings);

        /// <summary>
        /// Source and destination harvest year ids share a type, so swapping them still compiles.
        /// </summary>
        BusinessResult CopyToAnotherHarvestYear(Guid farmId, Guid sourceHarvestYearId, Guid destinationHarvestYearId);
    }
}
