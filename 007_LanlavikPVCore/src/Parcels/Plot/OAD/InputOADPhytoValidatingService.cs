/*
 * Exposes the OAD phyto validating operations by forwarding each request to
 * OADPhytoValidatingDalService. Every method creates a new BusinessResult, passes it into the
 * matching data-layer call and returns that same object, so whatever the data layer records on it
 * reaches the caller. Methods that read data also store the data layer's return value in the
 * result's Value. The class declares no fields, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.OAD;
using Lanlavik.PV.Common.Export.OADPhyto;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot.OAD;

namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    /// <summary>
    /// Service to manage OAD (validatings)
    /// </summary>
    #region InputOADPhytoValidatingService(public)
    public class InputOADPhytoValidatingService : ServiceBase, IInputOADPhytoValidatingService
    {
        /// <summary>
        /// Add OAD
        /// </summary>
        /// <param name="oads"></param>
        /// <returns></returns>
        public BusinessResult Add(List<OADPhytoValidating> oads)
        {
            BusinessResult b_Result = new BusinessResult();
            // The whole list goes to the data layer in one call, with null as the second argument
            // and the result object last.
            OADPhytoValidatingDalService.Add(oads, null, b_Result);
            return b_Result;
        }

        /// <summary>
        /// Update OAD
        /// </summary>
        /// <param name="oads"></param>
        /// <returns></returns>
        public BusinessResult Update(List<OADPhytoValidating> oads)
        {
            BusinessResult b_Result = new BusinessResult();
            OADPhytoValidatingDalService.Update(oads, null, b_Result);
            return b_Result;
        }

        /// <inheritdoc/>
        public BusinessResult Delete(List<Guid> oads)
        {
            BusinessResult b_Result = new BusinessResult();
            // Deletion works from ids alone; no entities are loaded here first.
            OADPhytoValidatingDalService.Delete(oads, null, b_Result);
            return b_Result;
        }

        /// <inheritdoc/>
        public BusinessResult<List<OADPhytoValidating>> Load(OADPhytoValidatingFilter filter)
        {
            BusinessResult<List<OADPhytoValidating>> b_Result = new BusinessResult<List<OADPhytoValidating>>();
            List<OADPhytoValidating> b_List = OADPhytoValidatingDalService.Load(filter, null, b_Result);
            // Value is set after the call returns, so it holds the returned list even if the data
            // layer recorded a problem on b_Result; callers should check what the result reports,
            // not only Value.
            b_Result.Value = b_List;
            return b_Result;
        }

        /// <inheritdoc/>
        public BusinessResult InvalidateFarmsByPlotIds(HashSet<Guid> ids, Guid harvestYearId, OADPhytoKind oad)
        {
            BusinessResult b_Result = new BusinessResult();
            // The ids arrive as a HashSet, so duplicate plot ids are already collapsed before the
            // data layer sees them.
            OADPhytoValidatingDalService.InvalidateFarmsByPlotIds(ids, harvestYearId, oad, null, b_Result);
            return b_Result;
        }

        /// <inheritdoc/>
        public BusinessResult UpdateScheduledTask(List<OADPhytoKind> oads, bool isActive)
        {
            var b_Result = new BusinessResult();
            // One isActive flag applies to every kind in the list.
            OADPhytoValidatingDalService.UpdateScheduledTask(oads, isActive, null, b_Result);
            return b_Result;
        }

        /// <inheritdoc/>
        public BusinessResult<string> GetMailRecipientLogError(OADPhytoKind oad, Guid harvestYearId)
        {
            var b_Result = new BusinessResult<string>();
            // Unlike the other calls, this one takes no null argument and the result object is its
            // last parameter.
            var b_List = OADPhytoValidatingDalService.GetMailRecipientLogError(oad, harvestYearId, b_Result);
            b_Result.Value = b_List;
            return b_Result;
        }

        /// <inheritdoc/>
        public BusinessResult<Dictionary<Guid, List<OADPhytoValidatingExportInfos>>> LoadExportInfos(HashSet<Guid> ids, Guid harvestYearId, OADPhytoKind oad)
        {
            BusinessResult<Dictionary<Guid, List<OADPhytoValidatingExportInfos>>> b_Result = new BusinessResult<Dictionary<Guid, List<OADPhytoValidatingExportInfos>>>();
            // The result object is passed in before Value is assigned from the same call's return,
            // so the data layer can record on it while building the dictionary.
            b_Result.Value = OADPhytoValidatingDalService.LoadExportInfos(ids, harvestYearId, oad, null, b_Result);
            return b_Result;
        }

        /// <inheritdoc/>
        public BusinessResult<Dictionary<Guid, List<OADPhytoKindFarm>>> LoadOADPhytoUrl(List<Guid> farmIds)
        {
            var b_Result = new BusinessResult<Dictionary<Guid, List<OADPhytoKindFarm>>>();
            // Here b_Result comes before null, the reverse of Add, Load and the other calls that
            // pass null first.
            b_Result.Value = OADPhytoValidatingDalService.LoadOADPhytoUrl(farmIds, b_Result, null);
            return b_Result;
        }

        /// <inheritdoc/>
        public BusinessResult<string?> GetNationalIdentificationPrescriber(Guid farmId, Guid harvestYearId, OADPhytoKind kind)
        {
            var b_Result = new BusinessResult<string?>();
            // Value is typed string?, so a null returned by the data layer passes straight through
            // to the caller.
            b_Result.Value = OADPhytoValidatingDalService.GetNationalIdentificationPrescriber(farmId, harvestYearId, kind, b_Result, null);
            return b_Result;
        }
    }
    #endregion InputOADPhytoValidatingService(public)
}
