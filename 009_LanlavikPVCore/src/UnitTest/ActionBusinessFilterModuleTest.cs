/*
 * Runs MSTest load scenarios against an ActionBusinessFilterModule and traces how long each step
 * takes through UILoadTestHelper. Every test builds the module the same way: a new ActionFilter
 * whose DefaultFilterSettings start as a copy of PVContextManager's defaults. The tests then read
 * the module's current view and ask ActionTestHelper for random id lists for operations, crops,
 * plots or equipment. LoadFilteredActionsV2 writes each list back into the filter view and then
 * loads actions through an InputActionModule. Most tests turn any exception into an inconclusive
 * result, while V2 logs the exception and rethrows it.
 */
namespace Lanlavik.PV.Core.UnitTest
{
    #region Using

    using System;
    using System.Collections.Generic;

    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Entities;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.TestUtils;
    using Lanlavik.PV.Core;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Action.ActionBusinessFilter;
    using Lanlavik.PV.Core.Action.InputAction;
    using Lanlavik.PV.Core.UITestUtils;
    using Lanlavik.PV.Common.UITestUtils;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using System.Linq;
    using Lanlavik.PV.Core.UnitTest.Action;

    #endregion Using

    /// <summary>
    /// Contient tous les tests de la classe <see cref="ActionBusinessFilterModule" />.
    /// </summary>
    [TestClass]
    public partial class ActionBusinessFilterModuleTest : UnitTestPVBase
    {
        /// <summary>
        /// The think time
        /// </summary>
        private readonly int _thinkTime = 500;

        /// <summary>
        /// Default  contructor
        /// </summary>
        public ActionBusinessFilterModuleTest()
        {
            // MSTest creates a new instance of the test class for each test method, so this static
            // flag is set again before every test runs. It then stays set for any later code in
            // the same process.
            LoadTestHelper.UseTraceMode = true;
        }

        /// <summary>
        /// Charge les matériels utilisés pour une sélection réduite de sociétés et d'exploitations.
        /// </summary>
        [TestMethod]
        public void LoadUsedEquipmentsLessData()
        {
            // The module is built with a null argument, and its state is supplied through the
            // properties set below. CurrentEntity must be assigned before the settings lines that
            // follow can reach DefaultFilterSettings.
            var actionFilterModule = new ActionBusinessFilterModule(null);

            actionFilterModule.CurrentEntity = new ActionFilter();

            // A fresh settings instance is created and filled by Copy. Because this is a separate
            // object, the CompanyIds and FarmIds assignments below replace lists on this object,
            // not on the object that PVContextManager exposes.
            actionFilterModule.CurrentEntity.DefaultFilterSettings = new DefaultFilterSettings();

            actionFilterModule.CurrentEntity.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

            // This narrowing of the defaults to three companies is what sets this test apart from
            // LoadUsedEquipments. The replacement happens after Copy, so it overrides whatever
            // company list the defaults supplied.
            actionFilterModule.CurrentEntity.DefaultFilterSettings.CompanyIds = new List<Guid>
                                {
                                    new Guid("F2578AFF-02A7-45E8-8ECC-CE8960A47215"), 
                                    new Guid("3BC53349-9C47-440E-BFA6-FE27C2235BED"), 
                                    new Guid("6461CD60-E703-4356-BEC3-4673E76AF0DF")
                                };

            // The copied farm list is replaced with 30 farm ids, and the companies and farms
            // together make up the reduced selection. The list must be assigned after Copy, or
            // Copy would overwrite it.
            actionFilterModule.CurrentEntity.DefaultFilterSettings.FarmIds = new List<Guid>
                                {
                                    new Guid("E75A2C40-ABA1-4E94-AF25-02709C63B7C1"), 
                                    new Guid("A45BBC19-D217-4419-A378-029DC95FE471"), 
                                    new Guid("989356C3-58A1-47CD-AB43-029E5BDB5D05"), 
                                    new Guid("035862F6-076E-4472-BE47-072EDCD3F980"), 
                                    new Guid("28A26132-A6F6-4A32-805A-072F94BFDA61"), 
                                    new Guid("A540272C-2E40-46E2-9C89-0732839FB8B0"), 
                                    new Guid("BC582585-181C-4E27-983F-076B470F6E70"), 
                                    new Guid("8D972D65-585E-4C60-9475-0771D9EF0761"), 
                                    new Guid("02DB4FFA-8D43-4FAD-95E8-077D167709A1"), 
                                    new Guid("2130D639-5A99-48F7-98BC-078774B0A65D"), 
                                    new Guid("2115E499-F54C-4B9E-AA30-0793C552890F"), 
                                    new Guid("FBC06D64-3232-4C7E-8D90-07A15CC5E68B"), 
                                    new Guid("F98BAB68-C7F8-429A-BB68-5068B2416F78"), 
                                    new Guid("8D915821-E5DC-430A-8E46-507C934E26EB"), 
                                    new Guid("31987447-F0B9-4C18-A44D-5085E72A4A72"), 
                                    new Guid("A16FFFDA-EB25-406D-A4CC-508D3A98FAC1"), 
                                    new Guid("2657A750-FAF7-48FB-AAAE-5099AEBABF84"), 
                                    new Guid("162DF509-4D1E-4066-A805-50C21166F92F"), 
                                    new Guid("A474F03B-0FDA-4D89-8CA1-50D8CD45A84B"), 
                                    new Guid("5293E4D0-96E2-4788-B2CC-515A7A50BFE5"), 
                                    new Guid("BC3B69A2-023B-445C-9DB3-963268F893AA"), 
                                    new Guid("877152C9-B04E-4123-9CC1-9647A3D48D52"), 
                                    new Guid("676C660B-8DBF-463D-97C1-96494180233F"),
                                    new Guid("6242061D-A95A-47CE-8957-9659994F4C90"),
                                    new Guid("73C55D3D-7CD1-4C96-AE61-9661A820CD11"),
                                    new Guid("9479A15C-8B9C-4E32-B4E4-9664CAC2363A"),
                                    new Guid("DA2A986D-5163-4A04-9210-96888F942427"), 
                                    new Guid("ABDA4C0A-9C00-468E-ADAE-96A4F29EA1DD"), 
                                    new Guid("C82ACF93-8F86-404E-8D62-E8E602C6C053"), 
                                    new Guid("1B89B77C-C12D-4686-B417-E8E7752F4FD9")
                                                     };
            // Everything from reading the view to tracing the result sits inside the try, so a
            // failure anywhere in the load reaches the catch below.
            try
            {
                // The view is read straight from CurrentItem. This test does not call LoadFilter
                // or BeginEdit first, unlike LoadActionFilterLists and LoadFilteredActionsV2.
                var view = actionFilterModule.CurrentItem;

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement matériel");

                // The loader receives the property identifier, the view and the module together.
                // The fourth argument here is 60000, while the list tests pass 1000 for equipment.
                var resultIds = ActionTestHelper.GetRandomEquipmentIds(ActionFilterView.EquipmentIdsProperty, view, actionFilterModule, 60000);

                // A null result only skips the trace line. The test makes no assertion on the ids,
                // so it passes whenever no exception is thrown.
                if (resultIds != null)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : " + resultIds.Count +
                        " chargés");
                }
            }
            catch (Exception exception)
            {
                // Assert.Inconclusive throws, so any load exception marks the test as inconclusive
                // instead of failed, and the exception message is kept in the result text.
                Assert.Inconclusive(
                    "Le chargement des filtres métier a échoué : " + exception.Message);
            }
        }

        /// <summary>
        /// Charge les matériels utilisés selon le filtre par défaut.
        /// </summary>
        [TestMethod]
        public void LoadUsedEquipments()
        {
            var actionFilterModule = new ActionBusinessFilterModule(null);

            actionFilterModule.CurrentEntity = new ActionFilter();

            actionFilterModule.CurrentEntity.DefaultFilterSettings = new DefaultFilterSettings();

            // The setup matches LoadUsedEquipmentsLessData except that CompanyIds and FarmIds are
            // not replaced. The equipment load therefore runs against the full copied default
            // filter.
            actionFilterModule.CurrentEntity.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
            
            try
            {
                var view = actionFilterModule.CurrentItem;

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement matériel");

                // This makes the same call with the same fourth argument of 60000 as the
                // reduced-selection test, so trace timings from the two tests can be compared.
                var resultIds = ActionTestHelper.GetRandomEquipmentIds(ActionFilterView.EquipmentIdsProperty, view, actionFilterModule, 60000);

                if (resultIds != null)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : " + resultIds.Count +
                        " chargés");
                }
            }
            catch (Exception exception)
            {
                Assert.Inconclusive(
                    "Le chargement des filtres métier a échoué : " + exception.Message);
            }
        }

        /// <summary>
        /// Loads the four filter lists one after another on one view, with a think-time call before
        /// each list, and only traces how many ids each load returned.
        /// </summary>
        [TestMethod]
        public void LoadActionFilterLists()
        {
            var actionFilterModule = new ActionBusinessFilterModule(null);

            actionFilterModule.CurrentEntity = new ActionFilter();

            actionFilterModule.CurrentEntity.DefaultFilterSettings = new DefaultFilterSettings();

            actionFilterModule.CurrentEntity.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

            try
            {
                // LoadFilter runs only after CurrentEntity and its settings are in place, and
                // BeginEdit on ActionFilterSettings follows before the view is taken.
                // LoadFilteredActionsV2 uses the same order.
                actionFilterModule.LoadFilter();

                actionFilterModule.CurrentItem.ActionFilterSettings.BeginEdit();

                ActionFilterView actionFilterView = actionFilterModule.CurrentItem;

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement opération : ");
                // Each list load is preceded by ApplyThinkTime with the 500 held in _thinkTime, so
                // the same value separates all four loads.
                UILoadTestHelper.ApplyThinkTime(this._thinkTime);
                // Operations pass 3 as the fourth argument, while crops, plots and equipment pass
                // 1000.
                var operationIds = ActionTestHelper.GetRandomOperationIds(ActionFilterView.OperationIdsProperty, actionFilterView, actionFilterModule, 3);

                if (operationIds != null)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Chargement opération : " + operationIds.Count +
                        " chargés");
                }
                else
                {
                    // A null operation list is logged as a failure but does not stop the test. The
                    // crop, plot and equipment loads still run.
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Echec chargement liste opération");
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement culture : ");
                UILoadTestHelper.ApplyThinkTime(this._thinkTime);
                // The returned crop ids are only counted, and this test does not assign them back
                // to the view as V2 does.
                var cropIds = ActionTestHelper.GetRandomCropIds(ActionFilterView.CropIdsProperty, actionFilterView, actionFilterModule, 1000);
                if (cropIds != null)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Chargement culture : " + cropIds.Count +
                        " chargés");
                }
                else
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Echec chargement liste culture");
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement parcelle : ");
                UILoadTestHelper.ApplyThinkTime(this._thinkTime);
                var plotIds = ActionTestHelper.GetRandomPlotIds(ActionFilterView.PlotIdsProperty, actionFilterView, actionFilterModule, 1000);
                if (plotIds != null)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Chargement parcelle : " + plotIds.Count +
                        " chargés");
                }
                else
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Echec chargement liste parcelle");
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement matériel : ");
                UILoadTestHelper.ApplyThinkTime(this._thinkTime);
                // This is the last of the four loads. The test has no assertion after it, so
                // reaching this point without an exception passes the test.
                var equipmentIds = ActionTestHelper.GetRandomEquipmentIds(ActionFilterView.EquipmentIdsProperty, actionFilterView, actionFilterModule, 1000);
                if (equipmentIds != null)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Chargement matériel : " + equipmentIds.Count +
                        " chargés");
                }
                else
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Echec chargement liste matériel");
                }

            }
            catch (Exception exception)
            {
                Assert.Inconclusive(
                    "Le chargement des filtres métier a échoué : " + exception.Message);
            }
        }


        /// <summary>
        /// Each non-null list is assigned back to CurrentItem before the next one loads, so the
        /// filter builds up in the order operations, crops, plots, equipment. The assembled
        /// ActionFilter is then used to load actions.
        /// </summary>
        [TestMethod]
        public void LoadFilteredActionsV2()
        {
            var actionFilterModule = new ActionBusinessFilterModule(null);

            actionFilterModule.CurrentEntity = new ActionFilter();

            actionFilterModule.CurrentEntity.DefaultFilterSettings = new DefaultFilterSettings();

            actionFilterModule.CurrentEntity.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

            try
            {
                actionFilterModule.LoadFilter();

                actionFilterModule.CurrentItem.ActionFilterSettings.BeginEdit();

                ActionFilterView actionFilterView = actionFilterModule.CurrentItem;

                // currentDate is reset just before each loader call, so the trace line written
                // before the reset is not included in the measured time.
                DateTime currentDate;

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement opération : ");
                // As an example, if currentDate is 10:00:00.000 and the success trace is built at
                // 10:00:01.250, the logged time is 1250 ms.
                currentDate = DateTime.Now;
                var operationIds = ActionTestHelper.GetRandomOperationIds(ActionFilterView.OperationIdsProperty, actionFilterView, actionFilterModule, 3);
                if (operationIds != null)
                {
                    // Only a non-null result is written back. On null, OperationIds keeps whatever
                    // LoadFilter left in it.
                    actionFilterModule.CurrentItem.OperationIds = operationIds;

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Chargement opération : " + operationIds.Count +
                                                                    " chargés temps(ms) : " +
                                                                    (DateTime.Now - currentDate).TotalMilliseconds);
                }
                else
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Echec chargement liste opération");

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement culture : ");
                currentDate = DateTime.Now;
                var cropIds = ActionTestHelper.GetRandomCropIds(ActionFilterView.CropIdsProperty, actionFilterView, actionFilterModule, 1000);
                if (cropIds != null)
                {
                    // The write-back is on CurrentItem, the same property path the view variable
                    // was read from, and it runs before the plot list is requested.
                    actionFilterModule.CurrentItem.CropIds = cropIds;

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Chargement culture : " + cropIds.Count +
                                                                    " chargés temps(ms) : " +
                                                                    (DateTime.Now - currentDate).TotalMilliseconds);
                }
                else
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Echec chargement liste culture");

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement parcelle : ");
                currentDate = DateTime.Now;
                var plotIds = ActionTestHelper.GetRandomPlotIds(ActionFilterView.PlotIdsProperty, actionFilterView, actionFilterModule, 1000);
                if (plotIds != null)
                {
                    actionFilterModule.CurrentItem.PlotIds = plotIds;

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Chargement parcelle : " + plotIds.Count +
                                                                    " chargés temps(ms) : " +
                                                                    (DateTime.Now - currentDate).TotalMilliseconds);
                }
                else
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Echec chargement liste parcelle");

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Chargement matériel : ");
                currentDate = DateTime.Now;
                var equipmentIds = ActionTestHelper.GetRandomEquipmentIds(ActionFilterView.EquipmentIdsProperty, actionFilterView, actionFilterModule, 1000);
                if (equipmentIds != null)
                {
                    // Equipment is the last list assigned before the action load, and a null
                    // result leaves EquipmentIds as it was.
                    actionFilterModule.CurrentItem.EquipmentIds = equipmentIds;

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Chargement matériel : " + equipmentIds.Count +
                                                                    " chargés temps(ms) : " +
                                                                    (DateTime.Now - currentDate).TotalMilliseconds);
                }
                else
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Echec chargement liste matériel");

                // The input module gets the module's CurrentEntity, which is the ActionFilter
                // instance created at the start of this test.
                InputActionModule iam = new InputActionModule();
                iam.ActionFilter = actionFilterModule.CurrentEntity;
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Debut du chargement via le module");
                currentDate = DateTime.Now;
                // Actions are loaded with ActionInfoLevels.All and two null arguments. The elapsed
                // time is measured from the reset just before this call.
                iam.LoadData(ActionInfoLevels.All, null, null);
                // Reading CurrentItems.Count happens inside the try, so an exception raised while
                // reading it reaches the catch like one from LoadData.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now + " : Fin , " + iam.CurrentItems.Count + " elements chargés temps(ms) : " + (DateTime.Now - currentDate).TotalMilliseconds);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Fin[LoadFilteredActionV2]");


            }
            catch (Exception ex)
            {
                // Unlike the other tests, the exception is logged with its object and then
                // rethrown, so the test fails. A bare throw keeps the original stack trace.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception[LoadFilteredActionV2] : ", ex);
                throw;
            }
        }
    }
    
}
