/*
 * Defines the input contract for islets. It covers adding, updating, deleting, cutting and merging
 * islets, along with counts and loads by IsletFilter, code lookups per farm, harvest year and
 * islet kind, copies into other object kinds, ALRARIX comparison and update, PAC reference
 * copying, and islet generation across harvest years. Write calls take the islets with their
 * PVMapObject list and a sheet id. Outcomes come back either as a returned BusinessResult or
 * through an out parameter, depending on the member.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Parcels.Islet;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Contrat du service InputIsletService
    /// </summary>
    public interface IInputIsletService
    {
        BusinessResult AddIslet(Lanlavik.PV.Common.Parcels.Islet.Islet islet);

        BusinessResult AddIslets(List<Lanlavik.PV.Common.Parcels.Islet.Islet> islets, List<PVMapObject> mapObjects, Guid sheetId);

        /// <summary>
        /// void return, so the only outcome is the out businessResult.
        /// </summary>
        void DeleteIslets(List<Guid> idIslets, out BusinessResult businessResult);

        /// <summary>
        /// Takes the ids of the islets being cut and the IsletMapObject pieces produced by the cut.
        /// </summary>
        BusinessResult Cut(List<Guid> cuttedIds, List<IsletMapObject> cuts);

        BusinessResult<Int32> InputThreshold();

        BusinessResult<int> Count(IsletFilter filter);

        BusinessResult<List<Lanlavik.PV.Common.Parcels.Islet.Islet>> Load(IsletFilter filter);

        void UpdateIslet(Lanlavik.PV.Common.Parcels.Islet.Islet islet, out BusinessResult businessResult);

        void UpdateIslets(IsletFilter isletFilter, List<Lanlavik.PV.Common.Parcels.Islet.Islet> islets, List<PVMapObject> mapObjects, Guid sheetId, out BusinessResult businessResult);

        /// <summary>
        /// Returns an int for the islet code. The AN variant below returns a long, so the two codes
        /// have different numeric ranges.
        /// </summary>
        int GetLastIsletCode(Guid farmId, Guid harvestYearId, PVIsletKinds isletKind, out BusinessResult businessResult);

        long GetLastIsletANCode(Guid farmId, Guid harvestYearId, PVIsletKinds isletKind, out BusinessResult businessResult);

        /// <summary>
        /// code is a nullable Int32, so a missing code can be passed in.
        /// </summary>
        bool CodeIsUsed(Int32? code, PVIsletKinds pVIsletKind, Guid harvestYearId, Guid farmId, out BusinessResult br);

        Guid GetIsletId(Lanlavik.PV.Common.Map.PVMapObject mapObject, IsletFilter filter, out BusinessResult businessResult);

        /// <summary>
        /// Three of the copy calls return CopyToResult with an out result. The spreading-unit copy
        /// below returns BusinessResult&lt;CopyToResult&gt; instead.
        /// </summary>
        CopyToResult CopyIsletsToIslets(HashSet<Guid> isletIds, CopyToSettings copyToSettings, out BusinessResult businessResult);

        CopyToResult CopyIsletsToPlots(HashSet<Guid> isletIds, CopyToSettings copyToSettings, out BusinessResult businessResult);

        CopyToResult CopyIsletsToSecondaryObjects(HashSet<Guid> isletIds, CopyToSettings copyToSettings, out BusinessResult businessResult);

        Lanlavik.Data.BusinessResult<CopyToResult> CopyIsletsToSpreadingUnits(HashSet<Guid> isletIds, CopyToSettings copyToSettings);

        /// <summary>
        /// Merges several islet ids into one new islet that has a single map object.
        /// </summary>
        BusinessResult MergeIslets(List<Guid> mergeIsletIds, Lanlavik.PV.Common.Parcels.Islet.Islet newIslet, PVMapObject mapObject);

        BusinessResult<List<ALRARIXComparison>> GetAlrarixComparisons();

        BusinessResult<IsletFromALRARIXIsletResult> UpdateIsletFromALRARIXIslet(List<Guid> alraRixIsletIds);

        /// <summary>
        /// Returns a Guid-to-Guid map. InputPlotService.GenerateParcelsFromPlots takes a
        /// Dictionary&lt;Guid, Guid&gt; named isletsDic, so this output matches that input.
        /// </summary>
        BusinessResult<Dictionary<Guid, Guid>> GenerateIslets(List<Guid> farmIds, List<Guid> farmGroupIds, Guid plotSourceHarvestYearId, Guid destinationHarvestYearId);

        BusinessResult<List<Guid>> CopyPacRefNumber(IsletFilter filter);
    }
}
