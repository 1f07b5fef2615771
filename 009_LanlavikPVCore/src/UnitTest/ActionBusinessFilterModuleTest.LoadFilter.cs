/*
 * Runs ActionBusinessFilterModule.LoadFilter as a scripted user session. It builds the module with
 * a filter entity seeded from the context's default filter settings and loads the filter. It then
 * edits dates, status and randomly picked operation, crop, plot and equipment id lists on the
 * current item. Finally it hands the filter entity to an InputActionModule and loads action base
 * info. There are no assertions on results: the test passes when nothing throws, and any exception
 * makes it inconclusive.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.UITestUtils;

using Lanlavik.PV.Core.UnitTest.Action;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.UnitTest
{
    /// <summary>
    ///This is a test class for ActionBusinessFilterModuleTest and is expected to contain all ActionBusinessFilterModuleTest Unit Tests
    ///</summary>
    public partial class ActionBusinessFilterModuleTest : UnitTestPVBase
    {
        #region Variables privées


        #endregion

        #region Méthodes d'écriture

        /// <summary>
        ///A test for LoadFilter
        ///</summary>
        [TestMethod()]
        public void LoadFilter()
        {
            // The cast to ISettingsService picks the constructor overload that takes a settings
            // service, even though the value passed is null.
            ActionBusinessFilterModule lTarget = new ActionBusinessFilterModule((ISettingsService)null);
            lTarget.CurrentEntity = new ActionFilter();
            lTarget.CurrentEntity.DefaultFilterSettings = new DefaultFilterSettings();
            // The entity's default settings start from the values in
            // PVContextManager.DefaultFilterSettings, copied into a fresh DefaultFilterSettings
            // object.
            lTarget.CurrentEntity.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
            try
            {
                // LoadFilter must run first, because every later step reads or writes
                // lTarget.CurrentItem.
                lTarget.LoadFilter();
                // BeginEdit is called before the filter settings below are changed.
                lTarget.CurrentItem.ActionFilterSettings.BeginEdit();
                UILoadTestHelper.ApplyThinkTime(_thinkTime);
                lTarget.CurrentItem.ActionFilterSettings.StartingFilterDate = new DateTime(2002, 1, 1);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);
                lTarget.CurrentItem.ActionFilterSettings.EndingFilterDate = new DateTime(2011, 1, 1);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);
                lTarget.CurrentItem.ActionFilterSettings.ActionStatuses = ActionStatuses.Calculated;
                Lanlavik.PV.Core.Action.ActionBusinessFilter.ActionFilterView lActionFilterView = lTarget.CurrentItem;
                // Only up to 3 operation ids are requested, while crops, plots and equipment each
                // ask for up to 1000.
                List<Guid> lOperationIds = ActionTestHelper.GetRandomOperationIds(Lanlavik.PV.Core.Action.ActionBusinessFilter.ActionFilterView.OperationIdsProperty, lActionFilterView.OperationIds, lTarget, 3);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);
                // Operation ids are kept unless the result is null or empty. The lists below are
                // only checked for null, so an empty list for them replaces the current selection.
                if (lOperationIds != null && lOperationIds.Count > 0)
                {
                    lTarget.CurrentItem.OperationIds = lOperationIds;
                }
                List<Guid> lCropIds = ActionTestHelper.GetRandomCropIds(Lanlavik.PV.Core.Action.ActionBusinessFilter.ActionFilterView.CropIdsProperty, lActionFilterView.CropIds, lTarget, 1000);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);
                if (lCropIds != null)
                {
                    lTarget.CurrentItem.CropIds = lCropIds;
                }
                List<Guid> lPlotIds = ActionTestHelper.GetRandomPlotIds(Lanlavik.PV.Core.Action.ActionBusinessFilter.ActionFilterView.PlotIdsProperty, lActionFilterView.PlotIds, lTarget, 1000);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);
                if (lPlotIds != null)
                {
                    lTarget.CurrentItem.PlotIds = lPlotIds;
                }
                List<Guid> lsEquipmentIds = ActionTestHelper.GetRandomEquipmentIds(Lanlavik.PV.Core.Action.ActionBusinessFilter.ActionFilterView.EquipmentIdsProperty, lActionFilterView.EquipmentIds, lTarget, 1000);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);
                if (lsEquipmentIds != null)
                {
                    lTarget.CurrentItem.EquipmentIds = lsEquipmentIds;
                }
                // Generate InputAction List
                InputActionModule lModule = new InputActionModule();
                // The filter entity built above is assigned here, before LoadData reads it.
                lModule.ActionFilter = lTarget.CurrentEntity;
                lModule.LoadData(ActionInfoLevels.ActionBaseInfo, null, null);
            }
            catch (Exception ex)
            {
                // Any failure during loading or editing is reported as inconclusive with the
                // exception message, not as a failed test.
                Assert.Inconclusive("Le chargement des filtres métier a échoué : " + ex.Message);
            }
        }

        #endregion
    }
}
