/*
 * Declares the secondary object contract, which also inherits the ILoader and IMerger contracts
 * for SecondaryObject with SecondaryObjectFilter. Counting, id lookup, loading and deletion all
 * select through the same filter, while Add and Update take map objects together with a
 * RightLinkLevel. Copies start either from map objects already in memory or from stored ids.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.Progiciel.Data;
using Lanlavik.Resources;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System.Transactions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;

namespace Lanlavik.PV.Core.Map.Secondary
{
    /// <summary>
    /// Contrat du service InputSecondaryObjectService
    /// </summary>
    public interface IInputSecondaryObjectService : ILoader<SecondaryObject, SecondaryObjectFilter>, IMerger<SecondaryObject, SecondaryObjectFilter>
    {
        BusinessResult<int> Count(SecondaryObjectFilter filter);

        /// <summary>
        /// Returns a GeometryTypeCount instead of the single total that Count gives.
        /// </summary>
        BusinessResult<GeometryTypeCount> DetailedCount(SecondaryObjectFilter filter);

        /// <summary>
        /// nbToLoad is nullable, so callers can pass null instead of a count.
        /// </summary>
        BusinessResult<List<Guid>> GetIds(SecondaryObjectFilter filter, int? nbToLoad);

        BusinessResult<List<SecondaryObject>> Load(SecondaryObjectFilter filter);

        /// <summary>
        /// Add and Update both require a RightLinkLevel alongside the objects.
        /// </summary>
        BusinessResult Add(IList<SecondaryObjectMapObject> secObjects, RightLinkLevel level);

        BusinessResult Update(IList<SecondaryObjectMapObject> secObjects, RightLinkLevel level);

        /// <summary>
        /// nbToDelete is optional and defaults to null, so a call with only a filter is valid.
        /// </summary>
        BusinessResult Delete(SecondaryObjectFilter filter, int? nbToDelete = null);

        /// <summary>
        /// Copies from map objects in memory; externalVariables is a list of string arrays passed
        /// alongside them, and the result is a CopyToResult like the id-based overload.
        /// </summary>
        BusinessResult<CopyToResult> CopySecondaryObjects(List<SecondaryObjectMapObject> source, List<string[]> externalVariables, CopyToSettings settings);

        BusinessResult<CopyToResult> CopySecondaryObjects(HashSet<Guid> ids, CopyToSettings copyToSettings);
    }
}
