/*
 * Declares the SNA contract: Count, Load and Delete select through an SnaFilter, and Add takes
 * SnaMapObject items. Copying goes either between harvest years for a list of farms or from a set
 * of ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;

namespace Lanlavik.PV.Core.Map.SNA
{
    /// <summary>
    /// Contrat du service InputSnaService
    /// </summary>
    public interface IInputSnaService
    {
        BusinessResult<int> Count(SnaFilter filter);

        BusinessResult<List<Sna>> Load(SnaFilter filter);

        BusinessResult Add(IList<SnaMapObject> snas);

        /// <summary>
        /// Returns void, so unlike the other calls its outcome is not reported through a
        /// BusinessResult.
        /// </summary>
        void Delete(SnaFilter filter);

        /// <summary>
        /// Copies for every listed farm from the source year id to the destination year id.
        /// </summary>
        BusinessResult Copy(List<Guid> farmIds, Guid srcHarvestYearId, Guid dstHarvestYearId);

        BusinessResult<CopyToResult> CopySna(HashSet<Guid> ids, CopyToSettings copyToSettings);
    }
}
