/*
 * Defines the contract for OAD phyto validation records. It covers add, update, delete and
 * filtered load, invalidating farms from a plot id set for one harvest year and OAD kind, toggling
 * scheduled tasks, and loading export infos, OAD URLs and mail recipients.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Export.OADPhyto;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.OAD;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    /// <summary>
    /// Contrat du service InputOADPhytoValidatingService
    /// </summary>
    public interface IInputOADPhytoValidatingService
    {
        BusinessResult Add(List<OADPhytoValidating> oads);

        BusinessResult Update(List<OADPhytoValidating> oads);

        BusinessResult Delete(List<Guid> oads);

        BusinessResult<List<OADPhytoValidating>> Load(OADPhytoValidatingFilter filter);

        BusinessResult InvalidateFarmsByPlotIds(HashSet<Guid> ids, Guid harvestYearId, OADPhytoKind oad);

        BusinessResult UpdateScheduledTask(List<OADPhytoKind> oads, bool isActive);

        BusinessResult<string> GetMailRecipientLogError(OADPhytoKind oad, Guid harvestYearId);

        /// <summary>
        /// Results are grouped per Guid key, each holding a list of export infos.
        /// </summary>
        BusinessResult<Dictionary<Guid, List<OADPhytoValidatingExportInfos>>> LoadExportInfos(HashSet<Guid> ids, Guid harvestYearId, OADPhytoKind oad);

        BusinessResult<Dictionary<Guid, List<OADPhytoKindFarm>>> LoadOADPhytoUrl(List<Guid> farmIds);

        /// <summary>
        /// The payload is a nullable string, so a success can still carry no prescriber
        /// identification.
        /// </summary>
        BusinessResult<string?> GetNationalIdentificationPrescriber(Guid farmId, Guid harvestYearId, OADPhytoKind kind);
    }
}
