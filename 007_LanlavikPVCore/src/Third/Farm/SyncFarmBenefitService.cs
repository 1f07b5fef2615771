/*
 * Connects farm benefits to the generic PC synchronization base: its overrides load, add, update
 * and delete benefit rows through FarmBenefitDalService and identify each row by a key made of
 * farm, benefit kind and harvest year. CheckDeletedFarms and CheckLinkedData each return a list of
 * keys for benefits whose farm or linked harvest year and company labors are reported missing, the
 * latter by way of SyncFarmBenefitRuleService. The static AddJoinCTTable and AddFilterCTTable
 * supply SQL fragments that join PV.Farm_HarvestYear_BenefitKind to PV.Farm and restrict it with
 * the farm group filter queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Third.Farm
{
	/// <summary>
	/// SyncServicePCBase d'Avantages
	/// </summary>
    public class SyncFarmBenefitService : SyncPCServiceBase<Benefit, List<Benefit>, FarmBenefitKey, SyncFilter, FarmBenefitFilter>, ISyncFarmBenefitService
    {
        #region SyncServiceBase
    
        /// <summary>
        /// The filter goes to the DAL sync loader together with a new BusinessResult; the returned
        /// result carries the loaded list.
        /// </summary>
        protected override BusinessResult<List<Benefit>> LoadEntities(FarmBenefitFilter filter)
        {
            BusinessResult<List<Benefit>> br = FarmBenefitDalService.LoadSync(filter,
                                                                              null,
                                                                              new BusinessResult());
            return br;
        }

        /// <summary>
        /// Added and updated entities go through the same AddOrUpdateSyncBenefits call; the filter
        /// is not used.
        /// </summary>
        protected override BusinessResult AddEntities(List<Benefit> addedEntities, FarmBenefitFilter filter)
        {
            BusinessResult br = FarmBenefitDalService.AddOrUpdateSyncBenefits(addedEntities, null);
            return br;
        }

        protected override BusinessResult UpdateEntities(List<Benefit> updatedEntities, FarmBenefitFilter filter)
        {
            BusinessResult br = FarmBenefitDalService.AddOrUpdateSyncBenefits(updatedEntities, null);
            return br;
        }

        protected override BusinessResult  DeleteEntities(List<FarmBenefitKey> deletedEntityIds, FarmBenefitFilter filter)
        {
            // Rows are deleted by their composite keys.
            BusinessResult br = FarmBenefitDalService.DeleteFarmBenefits(deletedEntityIds, null);
            return br;
        }

        protected override BusinessResult<List<FarmBenefitKey>> CheckDeletedFarms(List<Benefit> entities)
		{
            CommonRuleService commonRuleService = new CommonRuleService();
            BusinessResult internalBr = new BusinessResult();
            // A farm with several benefits appears here once per benefit; the list is passed on
            // without removing duplicates.
            List<Guid> farmIds = entities.Select((item) => item.FarmId).ToList();

            // The farm ids are checked against the FarmId column of PV.Farm, and internalBr is
            // shared with the DAL call below.
            List<Guid> unexistingFarmIds = commonRuleService.GetUnexistingIds<Guid>(farmIds, "PV.Farm", "FarmId", null, internalBr);

            // The returned keys are those of benefits belonging to the farms reported as missing.
            return FarmBenefitDalService.GetUnexistingFarmBenefitKeys(unexistingFarmIds, internalBr);
        }

        protected override BusinessResult<List<FarmBenefitKey>> CheckLinkedData(List<Benefit> entities)
        {
            // Value starts as an empty list so the loop can add to it and the result holds an
            // empty list when there are no violations.
            BusinessResult<List<FarmBenefitKey>> br = new BusinessResult<List<FarmBenefitKey>>()
            {
                Value = new List<FarmBenefitKey>()
            };
            br.Merge(new SyncFarmBenefitRuleService().CheckLinkedData(entities));

            if(br.HasViolations())
            {
                // Only violations of kind DescriptionDataDeleted are read, taking their "Id"
                // values as farm ids.
                List<Guid> ids = new CommonRule().GetViolatedEntityIds(br, "Id", (int)BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted);

                foreach(Guid id in ids)
                {
                    // Keys are de-duplicated by FarmId: two violations for the same farm yield one
                    // key, whose BenefitKindId and HarvestYearId keep their default values.
                    if(br.Value.Any((farmBenefitKey) => farmBenefitKey.FarmId.Equals(id)) == false)
                    {
                        br.Value.Add(new FarmBenefitKey()
                        {
                            FarmId = id,
                        });
                    }
                }
            }
            return br;
 		}

        protected override FarmBenefitKey GetEntityId(Benefit entity)
        {
            // The identity of a benefit row is the triple farm, benefit kind and harvest year.
            return new FarmBenefitKey()
            {
                BenefitKindId = entity.BenefitKindId,
                FarmId = entity.FarmId,
                HarvestYearId = entity.HarvestYearId,
            };
        }

        protected override List<FarmBenefitKey> GetExistingIds(List<Benefit> entities, BusinessResult br)
        {
            List<FarmBenefitKey> existingIds = FarmBenefitDalService.GetExistingIds(entities, null, br);
            return existingIds;
        }

        protected override List<FarmBenefitKey> GetUnexistingIds(List<Benefit> entities, BusinessResult br)
        {
            // No unexisting ids are computed here; the result is always an empty list.
            return new List<FarmBenefitKey>();
        }

        protected override string TableName
        {
            get { return "PV.Farm_HarvestYear_BenefitKind"; }
        }
        #endregion SyncServiceBase

       /// <summary>
       /// Ajoute les jointures supplémentaires pour le CT (@PV.CT.CTFilter.Farm). Override pour compléter le SyncTable_QUERY_BASE.
       /// format " INNER JOIN (...) ON (...) "
       /// </summary>
       /// <param name="syncContext"></param>
       /// <returns></returns>
       public static string AddJoinCTTable(SyncContext syncContext)
       {
           // The join matches on both FarmId and DomainId; the leading and trailing spaces let the
           // fragment be concatenated into a larger query. syncContext is not used.
           return " INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.Farm_HarvestYear_BenefitKind.FarmId AND PV.Farm.DomainId = PV.Farm_HarvestYear_BenefitKind.DomainId) ";
       }

        /// <summary>
        /// Ajoute les restrictions supplémentaires pour le CT (@PV.CT.CTFilter.Farm). Override pour compléter le SyncTable_CTFilter
        /// Dictionnaire de 2 requêtes de restrictions : @filterQuery pour différencier les IN NOT IN @filterQuery \n
        /// @updateFilterQuery pour ramener uniquement les modifs
        /// </summary>
        /// <param name="syncContext"></param>
        /// <returns></returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Filter queries come from the shared farm group helper, applied to PV.Farm with the
            // flag set to false.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
	}
}
