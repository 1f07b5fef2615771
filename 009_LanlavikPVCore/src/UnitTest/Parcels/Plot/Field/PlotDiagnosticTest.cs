/*
 * Exercises plot diagnostics on field plots under MSTest: each test builds an input plot module
 * with default filter settings, gets plots or plot ids, and runs phyto, fertilizing or PAC
 * diagnoses through the module or the diagnosis manager service. Which categories run is read from
 * the Phyto, Fertilizing and PAC parameters set in the constructor, and each step is written to
 * the test trace. Timings use named chronos, so every StartChrono key needs a matching StopChrono.
 * RunMultiDiagnosis starts twenty RunDiagnosisTask runs in parallel, and the index given to each
 * run keeps its chrono keys apart from the others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.PVEnvironment.Helper;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Initialization;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Diagnosis.Fertilizing;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Lanlavik.PV.Core.UnitTest.Parcels.Plot.Field
{

    [TestClass]
    public class PlotDiagnosticTest : UnitTestPVBase
    {
        /// <summary>
        /// Collects the result of the PlotDiagnosis call in AddPlotDiagnosticTest, whose violations
        /// are then asserted; no other test reads it.
        /// </summary>
        private BusinessResult _diagnosisBusinessResult = new BusinessResult();

        #region Constructeur

        public PlotDiagnosticTest()
        {
            LoadTestHelper.UseTraceMode = true;
            // Each test compares these against a fixed value (Phyto 1, Fertilizing 2, PAC 4), so
            // with these defaults every category branch runs.
            this.Parameters = new Dictionary<string, string>() { { "Phyto", "1" }, { "Fertilizing", "2" }, { "PAC", "4" } };
        }

        #endregion

        #region Ancienne méthode (pour rétro compatibilité)

        #region RunDiagnosisInternalTest
        /// <summary>
        /// Builds a non-visual module with map mode off, so no UI is needed, and gives it a fresh
        /// PlotFilter whose default settings are filled from the context defaults.
        /// </summary>
        private InputPlotModule InitializeInputPlotModule()
        {
            InputPlotModule modulePlotInput = InputPlotModule.GetInitializedModule(new PlotBusinessFilterModule(new InputDefaultFilterSettingsModule(null)));
            modulePlotInput.IsModeMapAllowed = false;
            modulePlotInput.IsVisual = false;
            modulePlotInput.PlotFilter = new PlotFilter();
            modulePlotInput.PlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            // The module gets its own DefaultFilterSettings object filled from PVContextManager,
            // so later filter reads such as HarvestYearId come from the context defaults.
            modulePlotInput.PlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : InitializeInputPlotModule -- Chargement du filtre métier OK");
            return modulePlotInput;
        }

        /// <summary>
        /// Loads the module's plots and traces the "LOAD" chrono time. Any exception is traced with
        /// message and stack but not rethrown, so the caller goes on with whatever CurrentItems the
        /// module then holds.
        /// </summary>
        private void LoadData(InputPlotModule inputPlotModule)
        {
            try
            {
                inputPlotModule.LoadData();
                string timeLoad = this.StopChrono("LOAD");

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : LoadData -- Chargement des données OK (" + timeLoad + ")");
            }
            catch (Exception e)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Message : " + e.Message);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Pile : " + e.StackTrace);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
            }
        }

        [TestMethod]
        public void AddPlotDiagnosticTest()
        {
            try
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Lancement de AddPlotDiagnosticTest");

                //Initialisation des parcelles
                var inputPlotModule = InitializeInputPlotModule();

                //Chargement des parcelles
                this.LoadData(inputPlotModule);

                // When CurrentItems is null no diagnosis runs and the test passes without an
                // assertion.
                if (inputPlotModule.CurrentItems != null)
                {
                    //Réalise le diagnostic sur les blocs
                    DiagnosisKind diagnosisKind = DiagnosisKind.PhytoProbMildew | DiagnosisKind.PhytoProbCMV | DiagnosisKind.PhytoProbOidium | DiagnosisKind.PhytoProbAnthracnose | DiagnosisKind.PhytoProbMonilia | DiagnosisKind.PhytoProbMag | DiagnosisKind.PhytoProbNecrosis | DiagnosisKind.PhytoProbOidium2;

                    List<Guid> plotIds = new List<Guid>();
                    // The diagnosis filter gets the ids of every loaded plot.
                    plotIds.AddRange(inputPlotModule.CurrentItems.Select(item => item.Id).ToList());

                    BusinessResult businessResult = new BusinessResult();
                    // Unit settings come from the settings service; any violation from that load
                    // fails the test before the diagnosis runs.
                    UnitSettings unitSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadUnit(ref businessResult);
                    UILoadTestHelper.AssertTest(businessResult.Violations);

                    // The diagnosis result is merged into the field, and its violations are
                    // asserted on the next line.
                    this._diagnosisBusinessResult.Merge(ServiceProviderHelper<IDiagnosisManagerService>.Instance.PlotDiagnosis(DiagnosisContext.PlotWindow, diagnosisKind, new DiagnosisFilter() { PlotIds = plotIds }, unitSettings));
                    UILoadTestHelper.AssertTest(_diagnosisBusinessResult.Violations);
                }
            }
            catch (Exception e)
            {
                // Any exception is traced and then rethrown, so the test fails on it.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception dans PlotDiagnosticInternalTest : " + e.Message);
                throw;
            }
        }
        #endregion

        #region RunDiagnosisTest

        [TestMethod]
        public void OldTestRunDiagnosis()
        {

            try
            {
                BusinessResult businessResult2;
                // businessResult2 is not checked, so a failed user load shows up only when
                // user.Login is read below.
                var user = ServiceProviderHelper<IInitializationService>.Instance.GetUser(new Guid(ClientContext.Current.UserId), out businessResult2);

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- DEBUT -- Login:" + user.Login);

                // Started before module set-up, so the "LOAD" time that LoadData stops covers both
                // initialisation and loading.
                this.StartChrono("LOAD");

                //Initialisation des parcelles
                var inputPlotModule = InitializeInputPlotModule();
                // Tells the module that it runs under this test; RunDiagnosisTask also copies this
                // flag into the diagnosis filter.
                inputPlotModule.IsLauchingFromPlotDiagnosticTest = true;

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- START -- LoadData()");
                //Chargement des parcelles
                this.LoadData(inputPlotModule);

                int IsPhyto = this.GetParameter<int>("Phyto");
                int IsFertilizing = this.GetParameter<int>("Fertilizing");
                int IsPAC = this.GetParameter<int>("PAC");
                this.StartChrono("DIAG");

                // The three categories run one after another on the same module, each setting
                // CurrentDiagnosisCategory before its RunDiagnosis call.
                if (IsPhyto == 1)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag Phyto --- Debut");
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag Phyto --- Nb parcelles : " + inputPlotModule.CurrentItems.Count().ToString());
                    inputPlotModule.CurrentDiagnosisCategory = DiagnosisCategory.Phyto;
                    inputPlotModule.RunDiagnosis(DiagnosisContext.PlotWindow);
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag Phyto --- Fin");
                }

                if (IsFertilizing == 2)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag Ferti --- Debut");
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag Ferti --- Nb parcelles : " + inputPlotModule.CurrentItems.Count().ToString());
                    inputPlotModule.CurrentDiagnosisCategory = DiagnosisCategory.Fertilizing;
                    // Fertilizing runs with an explicit set of kinds, unlike the phyto call above,
                    // which passes none.
                    inputPlotModule.RunDiagnosis(DiagnosisContext.PlotWindow, DiagnosisKind.Fertilizing | DiagnosisKind.AddDiagnosisKindAnomaliesProcess | DiagnosisKind.NitrogenNeed);
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag Ferti --- Fin");
                }

                if (IsPAC == 4)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag PAC --- Debut");
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag PAC --- Nb parcelles : " + inputPlotModule.CurrentItems.Count().ToString());
                    inputPlotModule.CurrentDiagnosisCategory = DiagnosisCategory.PAC;
                    inputPlotModule.RunDiagnosis(DiagnosisContext.PlotWindow, DiagnosisKind.PAC);
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- diag PAC --- Fin");
                }

                string timeDIAG = this.StopChrono("DIAG");
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- FIN                   (" + timeDIAG + ")");
            }
            catch (Exception e)
            {
                // Exceptions are only traced here, so this test does not fail on them.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : RunDiagnosis -- Exception dans RunDiagnosis : " + e.Message);
            }
        }

        [TestMethod]
        public async Task RunDiagnosis()
        {
            // Uses the default index 1, so the chronos are named "LOAD1" and "DIAG1".
            await RunDiagnosisTask();
        }
        #endregion

        /// <summary>
        /// i only builds chrono keys: for i = 3 the keys are "LOAD3" and "DIAG3", so parallel runs
        /// do not share a timer. Exceptions are traced and not rethrown.
        /// </summary>
        private async Task RunDiagnosisTask(int i=1)
        {
            BusinessResult businessResult;
            DiagnosisFilter filter;
            // Starts with no flags so the phyto branch can build its set with ^=.
            DiagnosisKind diagnosisKind = DiagnosisKind.None;
            string strDiag = "";
            PVPlotKinds plotKind = PVPlotKinds.Field;

            int IsPhyto = this.GetParameter<int>("Phyto");
            int IsFertilizing = this.GetParameter<int>("Fertilizing");
            int IsPAC = this.GetParameter<int>("PAC");

            try
            {
                var user = ServiceProviderHelper<IInitializationService>.Instance.GetUser(new Guid(ClientContext.Current.UserId), out businessResult);

                //Initialisation des parcelles
                var inputPlotModule = InitializeInputPlotModule();
                inputPlotModule.IsLauchingFromPlotDiagnosticTest = true;

                // The branches run in order and each later one replaces the category, the kind and
                // the trace prefix. With the constructor's parameters (1, 2, 4) all three match,
                // so the run ends with the PAC category, DiagnosisKind.PAC, plot kind PAC and the
                // PAC prefix.
                if (IsPhyto == 1)
                {
                    inputPlotModule.CurrentDiagnosisCategory = DiagnosisCategory.Phyto;
                    // Each ^= toggles one flag on the value built so far.
                    diagnosisKind ^= DiagnosisKind.PhytoProbMmaj;
                    diagnosisKind ^= DiagnosisKind.NoteVeg;
                    diagnosisKind ^= DiagnosisKind.PhytoProbCalm;
                    diagnosisKind ^= DiagnosisKind.PhytoProbOidium;
                    diagnosisKind ^= DiagnosisKind.TempsTravail;
                    diagnosisKind ^= DiagnosisKind.PhytoProbMildew;
                    diagnosisKind ^= DiagnosisKind.PhytoProbMaj;
                    diagnosisKind ^= DiagnosisKind.PhytoData;

                    strDiag = " : RunDiagnosis -- diag Phyto --- ";
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + strDiag + "DEBUT -- Login:" + user.Login);
                }
                if (IsFertilizing == 2)
                {
                    inputPlotModule.CurrentDiagnosisCategory = DiagnosisCategory.Fertilizing;
                    // Plain assignment, so any phyto flags set above are dropped.
                    diagnosisKind = InputPlotModule.FertiDiagnosisKind;
                    strDiag = " : RunDiagnosis -- diag Ferti --- ";
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + strDiag + "DEBUT -- Login:" + user.Login);
                }
                if (IsPAC == 4)
                {
                    inputPlotModule.CurrentDiagnosisCategory = DiagnosisCategory.PAC;
                    diagnosisKind = DiagnosisKind.PAC;
                    // Only the PAC branch changes the plot kind that LoadPlotIds receives;
                    // otherwise it stays Field.
                    plotKind = PVPlotKinds.PAC;
                    strDiag = " : RunDiagnosis -- diag PAC   --- ";
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + strDiag + "DEBUT -- Login: " + user.Login);
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + strDiag + "START -- LoadPlotIds()");
                // The timer covers only the plot id query, not module set-up.
                this.StartChrono(String.Format("LOAD{0}", i));
                //Chargement des ids des parcelles
                var ids = ServiceInstanceHelper.InputPlotService.LoadPlotIds(inputPlotModule.PlotFilter, plotKind);
                string timeLoad = this.StopChrono(String.Format("LOAD{0}", i));

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + strDiag + "END   -- LoadPlotIds -- Chargement des Ids de parcelles OK (" + timeLoad + ")");
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + strDiag + "Nb parcelles : " + ids.Value.Count.ToString());

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + strDiag + "START -- DiagnosisManagerService.PlotDiagnosis()");
                // Either flag selects the fertilizing filter, which carries the action statuses.
                // The other filter carries the harvest year and the production-environment flag.
                // Both carry the plot ids and the test flag.
                if (diagnosisKind.HasFlag(DiagnosisKind.FertiManagerPlot) || diagnosisKind.HasFlag(DiagnosisKind.NitrogenNeed))
                {
                    filter = new FertiDiagnosisFilter()
                    {
                        PlotIds = ids.Value,
                        ActionStatus = inputPlotModule.ActionFilterSettings.ActionStatuses,
                        IsLauchingFromPlotDiagnosticTest = inputPlotModule.IsLauchingFromPlotDiagnosticTest,
                    };
                }
                else
                {
                    filter = new DiagnosisFilter()
                    {
                        PlotIds = ids.Value,
                        HarvestYearId = inputPlotModule.PlotFilter.DefaultFilterSettings.HarvestYearId,
                        IsProdEnvironment = EnvironmentHelper.IsProdEnvironment,
                        IsLauchingFromPlotDiagnosticTest = inputPlotModule.IsLauchingFromPlotDiagnosticTest,
                    };
                };

                this.StartChrono(String.Format("DIAG{0}", i));
                // Uses a new UnitSettings instead of loading the user's unit settings as
                // AddPlotDiagnosticTest does.
                var resultDiag = ServiceInstanceHelper.DiagnosisManagerService.PlotDiagnosis(DiagnosisContext.PlotWindow, diagnosisKind, filter, new UnitSettings());
                // Only a successful result is merged into the result returned by GetUser. A failed
                // one is neither merged nor asserted.
                if (resultDiag.IsSuccess)
                {
                    businessResult.Merge(resultDiag);
                }
                string timeDIAG = this.StopChrono(String.Format("DIAG{0}", i));
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + strDiag + "END   -- DiagnosisManagerService.PlotDiagnosis()           (" + timeDIAG + ")");
                this.StartChrono("DIAG");
            }
            catch (Exception e)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Message : " + e.Message);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Pile    : " + e.StackTrace);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
            }
        }

        #endregion

        #region Test avec la nouvelle méthode

        /// <summary>
        /// Lance plusieurs diag de parcelles en simultané
        /// </summary>
        [TestMethod]
        public void RunMultiDiagnosis()
        {
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "Start Multi Diag");
            // Calls RunDiagnosisTask for i from 0 to 19 on worker threads, so chrono keys run from
            // "LOAD0"/"DIAG0" to "LOAD19"/"DIAG19".
            var o = Parallel.For(0, 20, i => RunDiagnosisTask(i));
            // The end message is traced only when the loop result reports completion.
            if (o.IsCompleted)
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "End Multi Diag");
        }

        #endregion

    }
}
