/*
 * Prepares action test data for a local and a central side, then launches a synchronisation
 * between them. Each side's data comes from one list of four counts passed to PrepareActionData
 * with a fixed harvest year: 2011 for central and 2012 for local. That method runs the delete,
 * update, add and duplicate steps of ActionDataGenerationHelper in that order, skipping any step
 * whose count is zero or less. One test method fills the data and the other runs the
 * synchronisation for a single accounting year.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Synchro;
using Lanlavik.PV.Common.TestUtils;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Action
{
    [TestClass]
    public class SyncActionTest : SyncUnitTestPVBase
    {
        /// <summary>
        /// Counts are indexed as 0 add, 1 duplicate, 2 update, 3 delete, so locally 300 are
        /// deleted, 300 updated, 10 added and 1190 duplicated.
        /// </summary>
        List<int> _prepareLocalActionData = new List<int>() { 10, 1190, 300, 300 };
        /// <summary>
        /// Central counts in the same order: 20 deleted, 20 updated, 10 added and 10 duplicated.
        /// </summary>
        List<int> _prepareCentralActionData = new List<int>() { 10, 10, 20, 20 };

        public SyncActionTest()
        {
            // Set in the constructor so trace mode is already on when any test in this class runs.
            LoadTestHelper.UseTraceMode = true;
        }

        protected override void PrepareCentralData(BusinessResult businessResult)
        {
            PrepareActionData(_prepareCentralActionData, 2011);
        }

        protected override void PrepareLocalData(BusinessResult businessResult)
        {
            PrepareActionData(_prepareLocalActionData, 2012);
        }

        /// <summary>
        /// Each step builds a fresh parameter object, so a setting given for one step does not
        /// carry into the next, such as ActionInfoLevels for the update or the counts for the add.
        /// </summary>
        private void PrepareActionData(List<int> prepareActionData, int harvestYearId)
        {
            ActionDataGenerationParameters actionDataGenerationParameters;
            ActionDataGenerationHelper helper = new ActionDataGenerationHelper();

            // Deletion runs first and reads the last list entry.
            if (prepareActionData[3] > 0)
            {
                actionDataGenerationParameters = new ActionDataGenerationParameters()
                {
                    UnitTestBase = this,
                    IsDefaultFilterSettingsInitializing = true,
                    EntitiesCount = prepareActionData[3],
                    AreEntitiesLoading = true,
                    IsThinkTimeApplying = false,
                    HarvestYearId = harvestYearId,
                };
                helper.DeleteEntities(actionDataGenerationParameters);
            }

            if (prepareActionData[2] > 0)
            {
                actionDataGenerationParameters = new ActionDataGenerationParameters()
                {
                    UnitTestBase = this,
                    EntitiesCount = prepareActionData[2],
                    AreEntitiesLoading = true,
                    IsThinkTimeApplying = false,
                    IsDefaultFilterSettingsInitializing = true,
                    ActionInfoLevels = ActionInfoLevels.BaseInformations,
                    HarvestYearId = harvestYearId,
                };

                helper.UpdateEntities(actionDataGenerationParameters);
            }

            // Each added action is generated with 3 plots and with one supply, one third and one
            // equipment.
            if (prepareActionData[0] > 0)
            {
                actionDataGenerationParameters = new ActionDataGenerationParameters()
                {
                    UnitTestBase = this,
                    EntitiesCount = prepareActionData[0],
                    AreEntitiesLoading = true,
                    IsThinkTimeApplying = false,
                    IsDefaultFilterSettingsInitializing = true,
                    PlotCount = 3,
                    SupplyCount = 1,
                    ThirdCount = 1,
                    EquipmentCount = 1,
                    HarvestYearId = harvestYearId,
                };

                helper.AddEntities(actionDataGenerationParameters);
            }

            if (prepareActionData[1] > 0)
            {
                actionDataGenerationParameters = new ActionDataGenerationParameters()
                {
                    UnitTestBase = this,
                    EntitiesCount = prepareActionData[1],
                    AreEntitiesLoading = true,
                    IsThinkTimeApplying = false,
                    IsDefaultFilterSettingsInitializing = true,
                    HarvestYearId = harvestYearId,
                };

                // The count passed here is 1190 on the local side and 10 on the central side.
                helper.DuplicateEntity(actionDataGenerationParameters);
            }
        }

        [TestMethod]
        public void PrepareSyncActionData()
        {
            BusinessResult businessResult = new BusinessResult();

            //Preparation des données
            PrepareData(businessResult);
        }

        [TestMethod]
        public void LaunchSyncActionTest()
        {
            BusinessResult businessResult = new BusinessResult();
            // The single accounting year id passed to the synchronisation.
            List<Guid> listAccountingYearIdOut = new List<Guid>()
            {
                new Guid("4B4BB293-C9AA-4A3B-A63A-4C43D5BAA6C1")
            };

            LaunchSynchro(listAccountingYearIdOut, businessResult);
        }
    }
}
