namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Service Of Instance Fertilizer
    /// </summary>
    public class InputFertilizerService : ServiceBase, IInputFertilizerService, ILoader<PV.Common.Supply.Fertilizer.Fertilizer, PV.Common.Supply.Fertilizer.FertilizerFilter>, IMerger<PV.Common.Supply.Fertilizer.Fertilizer, PV.Common.Supply.Fertilizer.FertilizerFilter>
    {
        #region Fertilizer

        #region Add

        /// <summary>
        /// Add an entity of Fertilizer kind in db
        /// </summary>
        /// <param name="fertilizer">entity Fertilizer to add</param>
        /// <param name="isWarningTestNeeded">parameter indicating whether or not a the test of warning</param>
        /// <param name="harvestYearId">Id of the harvest year</param>
        /// <returns>Business result containing the domain Recognition, violations, etc.</returns>
        [IPSecurityAspect(Common.Entities.Function.FunctionId.SUPPLY_43)]
        public BusinessResult AddFertilizer(PV.Common.Supply.Fertilizer.Fertilizer fertilizer, bool isWarningTestNeeded, Guid harvestYearId)
        {
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");
            PV.Common.Supply.Fertilizer.FertilizerCollection fertilizerCollection = new PV.Common.Supply.Fertilizer.FertilizerCollection();
            FertilizerRuleService fertilizerRule = new FertilizerRuleService();

            // A fresh key is set before the rule check so every violation attaches to this
            // instance; any caller-supplied RecognitionId is overwritten.
            fertilizer.RecognitionId = Guid.NewGuid();

            fertilizerCollection.Add(fertilizer);

            // The entity is wrapped in a one-item collection because the rule and data services
            // work on collections only.
            BusinessResult businessResult = fertilizerRule.CheckFertilizers(fertilizerCollection, PV.Common.Supply.Fertilizer.FertilizerInfoLevels.Create, isWarningTestNeeded);

            // Nothing is written when the rule check fails, so the returned result then carries
            // only the rule violations plus the coefficient check below.
            if (businessResult.IsSuccess)
            {
                FertilizerDalService fertilizerService = new FertilizerDalService();

                businessResult = fertilizerService.AddFertilizers(fertilizerCollection, new PV.Common.Supply.Fertilizer.FertilizerFilter { UnitConversionMode = UnitConversionMode.User });
            }

            // The efficiency coefficient check runs whether or not the insert succeeded, and its
            // violations are merged into the same result.
            BusinessResult businessResultUpdateFertilizer = FertilizerRuleService.CheckEfficiencyCoefficient(fertilizer, harvestYearId);

            businessResult.Merge(businessResultUpdateFertilizer);

            return businessResult;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Delete the entities of Fertilizer kind in db
        /// </summary>
        /// <param name="fertilizerIds">List of id of the entity to delete</param>
        /// <returns>Business result containing the domain Recognition, violations, etc.</returns>
        [IPSecurityAspect(Common.Entities.Function.FunctionId.SUPPLY_45)]
        public BusinessResult DeleteFertilizers(List<Guid> fertilizerIds)
        {
            ParameterHelper.CheckNullParameter(fertilizerIds, "fertilizerIds");

            // Service access
            FertilizerDalService fertilizerService = new FertilizerDalService();

            // entities claims
            return fertilizerService.DeleteFertilizers(fertilizerIds, new PV.Common.Supply.Fertilizer.FertilizerFilter());
        }

        #endregion

        #region Update

        /// <summary>
        /// Update the entity kind of Fertilizer in db
        /// </summary>
        /// <param name="fertilizer">entity of Fertilizer kind to update in db</param>
        /// <param name="fertilizerInfoLevels">Enumerated type : Fertilizer type of the info property</param>
        /// <param name="isWarningTestNeeded">parameter indicating whether or not a the test of warning</param>
        /// <param name="harvestYearId">Id of the harvest year</param>
        /// <returns>Business result containing the domain Recognition, violations, etc.</returns>
        [IPSecurityAspect(Common.Entities.Function.FunctionId.SUPPLY_42)]
        public BusinessResult UpdateFertilizer(PV.Common.Supply.Fertilizer.Fertilizer fertilizer, PV.Common.Supply.Fertilizer.FertilizerInfoLevels fertilizerInfoLevels, bool isWarningTestNeeded, Guid harvestYearId)
        {
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");
            ParameterHelper.CheckNullParameter(fertilizerInfoLevels, "fertilizerInfoLevels");

            // An empty result is built first so that every later check can be merged into it and
            // the write gate below sees all of them.
            BusinessResult businessResult = new BusinessResult();
            PV.Common.Supply.Fertilizer.FertilizerCollection fertilizerCollection = new PV.Common.Supply.Fertilizer.FertilizerCollection();
            fertilizerCollection.Add(fertilizer);

            BusinessResult businessResultFertilizerRule;
            FertilizerRuleService fertilizerRule = new FertilizerRuleService();

            // Return error(s) on the fertilizer
            businessResultFertilizerRule = fertilizerRule.CheckFertilizers(fertilizerCollection, fertilizerInfoLevels, isWarningTestNeeded);
            businessResult.Merge(businessResultFertilizerRule);

            // The farm group check runs only when the caller declares that farm group information
            // is being updated; other info levels skip it.
            if ((fertilizerInfoLevels & PV.Common.Supply.Fertilizer.FertilizerInfoLevels.FarmGroup) == PV.Common.Supply.Fertilizer.FertilizerInfoLevels.FarmGroup)
            {
                BusinessResult<bool> businessResultFarmGroup = fertilizerRule.CheckFertilizerFarmGroupChanged(fertilizer);
                businessResult.Merge(businessResultFarmGroup);
                // A farm group change is refused only when the earlier checks passed and the rule
                // service reports a change, so an already failing update gets no extra message.
                if (businessResult.IsSuccess && businessResultFarmGroup.Value)
                {
                    // The violation is attached to the FarmGroupId property under Description, the
                    // same path the foreign key handler uses, so the client shows both errors on
                    // the same field.
                    businessResult.EntitiesRef[fertilizer].PropertiesRef["Description"].EntityChildRef[fertilizer.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Right, BusinessViolationLevel.Error, "Core.Supply.Message.FarmGroupChangeError");
                }
            }

            // Apply only if we modify the type.
            if ((fertilizerInfoLevels & PV.Common.Supply.Fertilizer.FertilizerInfoLevels.Supplies) == PV.Common.Supply.Fertilizer.FertilizerInfoLevels.Supplies)
            {
                // A failed result here means the fertilizer is in use; its own violations are
                // dropped on purpose and serve only as a flag.
                businessResultFertilizerRule = fertilizerRule.CheckFertilizerUsed(fertilizerCollection);

                // if the entity is used, check that its supply kind has not changed.
                if (!businessResultFertilizerRule.IsSuccess)
                {
                    businessResultFertilizerRule = fertilizerRule.CheckFertilizerSupplyKindChanged(fertilizer);
                    businessResult.Merge(businessResultFertilizerRule);
                }
            }

            // The update is written only when every merged check so far succeeded, so warnings
            // that make IsSuccess false also block the write.
            if (businessResult.IsSuccess)
            {
                // Service access
                FertilizerDalService fertilizerService = new FertilizerDalService();

                businessResultFertilizerRule = fertilizerService.UpdateFertilizers(fertilizerCollection, new PV.Common.Supply.Fertilizer.FertilizerFilter { FertilizerInfoLevels = fertilizerInfoLevels, UnitConversionMode = UnitConversionMode.User });
                businessResult.Merge(businessResultFertilizerRule);
            }

            // With info level None nothing was meant to change, so the coefficient check is
            // skipped; otherwise it runs even if the update was refused.
            if (fertilizerInfoLevels != PV.Common.Supply.Fertilizer.FertilizerInfoLevels.None)
            {
                BusinessResult businessResultUpdateFertilizer = FertilizerRuleService.CheckEfficiencyCoefficient(fertilizer, harvestYearId);
                businessResult.Merge(businessResultUpdateFertilizer);
            }

            return businessResult;
        }

        #endregion

        #region Load

        /// <summary>
        /// Load the collection of Fertilizer kind instance in accordance with the filter 
        /// For a filter equal to none, a context menu is filled, and for the other constructed with the grid
        /// Remember that a instance can have information not filled
        /// </summary>
        /// <param name="fertilizerFilter">The entity which is the filter of Get Method</param>
        /// <returns> The business result contening the violations </returns>
        [IPSecurityAspect(Common.Entities.Function.FunctionId.SUPPLY_44)]
        public BusinessResult<PV.Common.Supply.Fertilizer.FertilizerCollection> LoadFertilizers(PV.Common.Supply.Fertilizer.FertilizerFilter fertilizerFilter)
        {
            ParameterHelper.CheckNullParameter(fertilizerFilter, "fertilizerFilter");
            // Sync loads are let through with fewer checks; the parameter checks below apply only
            // outside a full sync.
            SyncSqlQueryService.CheckSyncNullParameter(fertilizerFilter.FilterInfoLevels == FilterInfoLevels.SyncFull);

            if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.SyncFull)
            {
                ParameterHelper.CheckNullParameter(fertilizerFilter.FertilizerInfoLevels, "fertilizerInfoLevels");
                ParameterHelper.CheckNullParameter(fertilizerFilter.LoadingLevel, "loadingLevel");

                // Selection and Favorite loads work from an explicit id list, so that list must be
                // present; other loading levels ignore it.
                if (fertilizerFilter.LoadingLevel == LoadingLevel.Selection || fertilizerFilter.LoadingLevel == LoadingLevel.Favorite)
                {
                    ParameterHelper.CheckNullParameter(fertilizerFilter.Ids, "fertilizerFilter.Ids");
                }
            }

            FertilizerDalService fertilizerDal = new FertilizerDalService();

            return fertilizerDal.LoadFertilizers(fertilizerFilter);
        }

        /// <summary>
        /// Load FertilizerComponentDataSet by specified fertilizerId
        /// </summary>
        /// <param name="fertilizerId">Pk of Fertilizer CollectionFertilizer</param>
        /// <param name="fertilizerComponentDataSetInfoLevels">Fertilizer Component Data Set Info Levels</param>
        /// <param name="fertilizerFilter">Fertilizer filter</param>
        /// <returns>The business result contening the violations</returns>
        [IPSecurityAspect(Common.Entities.Function.FunctionId.SUPPLY_44)]
        public BusinessResult<PV.Common.Supply.Fertilizer.FertilizerComponentDataSetCollection> LoadFertilizerComponentDataSets(Guid fertilizerId, PV.Common.Supply.Fertilizer.FertilizerComponentDataSetInfoLevels fertilizerComponentDataSetInfoLevels, PV.Common.Supply.Fertilizer.FertilizerFilter fertilizerFilter)
        {
            ParameterHelper.CheckNullParameter(fertilizerId, "fertilizerId");
            ParameterHelper.CheckNullParameter(fertilizerComponentDataSetInfoLevels, "fertilizerComponentDataSetInfoLevels");

            FertilizerDalService fertilizerDal = new FertilizerDalService();

            return fertilizerDal.LoadFertilizerComponentDataSets(fertilizerId, fertilizerComponentDataSetInfoLevels, fertilizerFilter, null);
        }
        #endregion Load
        #endregion Fertilizer

        #region ILoader<FertilizerCollection, FertilizerFilter> Members

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>BusinessResult&lt;List&lt;Fertilizer&gt;&gt;.</returns>
        public BusinessResult<List<PV.Common.Supply.Fertilizer.Fertilizer>> LoadData(PV.Common.Supply.Fertilizer.FertilizerFilter filter)
        {
            BusinessResult<List<PV.Common.Supply.Fertilizer.Fertilizer>> businessResult = new BusinessResult<List<PV.Common.Supply.Fertilizer.Fertilizer>>();

            // Failures are copied through by the merge, and Value is set only on success, so
            // callers get null rather than a partial list.
            BusinessResult<PV.Common.Supply.Fertilizer.FertilizerCollection> businessResultLoad = this.LoadFertilizers(filter);

            businessResult.Merge(businessResultLoad);

            if (businessResult.IsSuccess)
            {
                businessResult.Value = businessResultLoad.Value;
            }

            return businessResult;
        }

        #endregion

        #region IMerger<FertilizerCollection, FertilizerFilter> Members

        /// <summary>
        /// Merges the data.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>BusinessResult.</returns>
        public BusinessResult MergeData(List<PV.Common.Supply.Fertilizer.Fertilizer> entities, PV.Common.Supply.Fertilizer.FertilizerFilter filter)
        {
            BusinessResult businessResult = null;

            FertilizerRuleService supplyRuleService = new FertilizerRuleService();

            // test null or empty
            if (entities.IsNullOrEmpty())
            {
                // Null is returned, not an empty result, for a null or empty list; callers must
                // handle a null result.
                return businessResult;
            }

            businessResult = new BusinessResult();

            // --------------------------------------------------------------------
            // Temporary Equality
            // --------------------------------------------------------------------

            // Check equality
            BusinessResult businessResultEquality = FertilizerRuleService.CheckUnicity(new PV.Common.Supply.Fertilizer.FertilizerCollection(entities), false);

            // When the only violations are unicity conflicts, those entities are matched to
            // existing ones rather than rejected.
            if (!businessResultEquality.AllViolations(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty() && businessResultEquality.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty())
            {
                // Only try to update entities that are equals
                HashSet<Guid> fertilizerId = new HashSet<Guid>(from item in businessResultEquality.EntitiesRef select (Guid)item.IdEntity["Id"]);
                // Only entities named in the unicity violations take part in the matching; the
                // rest are passed as the full comparison set.
                PV.Common.Supply.Fertilizer.FertilizerCollection fertilizers = new PV.Common.Supply.Fertilizer.FertilizerCollection(from ferti in entities where fertilizerId.Contains(ferti.Id) select ferti);

                BusinessResult businessResultFertilizerRule = supplyRuleService.SetUnicity(fertilizers, new PV.Common.Supply.Fertilizer.FertilizerCollection(entities));

                businessResult.Merge(businessResultFertilizerRule);
            }
            else
            {
                // Any violation other than unicity rejects the whole batch: the equality result is
                // merged, so the update below is skipped.
                if (!businessResultEquality.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty())
                {
                    businessResult.Merge(businessResultEquality);
                }
            }

            // Update the supplies instances
            if (businessResult.IsSuccess)
            {
                // Service access
                FertilizerDalService fertilizerService = new FertilizerDalService();

                // All entities are updated, including those matched by SetUnicity, using the
                // caller's filter unchanged.
                BusinessResult businessResultFertilizer = fertilizerService.UpdateFertilizers(new PV.Common.Supply.Fertilizer.FertilizerCollection(entities), filter);
                businessResult.Merge(businessResultFertilizer);
            }

            return businessResult;
        }

        #endregion
    }
}
