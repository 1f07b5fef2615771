/*
 * Runs two fertilizing scenarios against the configured services and reports through trace lines
 * or the Informations list instead of assertions. LoadFertiPlots chains three modules into an
 * InputFertiModule, gives it a plot filter whose settings are filled from the shared
 * PVContextManager defaults, and loads at plot level. It then traces the number of loaded items
 * with the time measured by the StartWatch and StopWatch pair. ComputeFertiAdvice loads open
 * fertilization advices through the advice service and passes them to FertilizingManager only when
 * the load succeeds and returns at least one advice.
 */
using System;
using System.Linq;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.Fertilizing;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using System.Diagnostics;
using Lanlavik.Data;
using Lanlavik.PV.Common.Advice;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.UnitTest.Fertilizing
{
    [TestClass]
    public class InputFertiModuleTest : UnitTestPVBase
    {
        #region Variables membres
        /// <summary>
        /// StartWatch creates this field and StopWatch reads it, so StopWatch must follow a
        /// StartWatch call; before that the field is null.
        /// </summary>
        Stopwatch stopwatch;

        #endregion variables membres

        #region Constructeur

        /// <summary>
        /// Constructeur.
        /// </summary>
        public InputFertiModuleTest()
        {
            // The constructor sets trace mode on each test instance, before its test method runs.
            LoadTestHelper.UseTraceMode = true;
        }

        /// <summary>
        /// Démarre le stopwatch pour le calcul du temps écoulé.
        /// </summary>
        private void StartWatch()
        {
            // A fresh Stopwatch is created on each call, so every measurement starts at zero and
            // earlier runs do not add up.
            stopwatch = new Stopwatch();
            stopwatch.Start();
        }

        /// <summary>
        /// Arrête le stopwatch et renvoie la mesure de temps.
        /// </summary>
        /// <returns>Information finale au format chaîne.</returns>
        private string StopWatch()
        {
            stopwatch.Stop();

            // An elapsed time of 1234 ms gives "(1234ms)", which callers append to their trace
            // text.
            return string.Format("({0}ms)", stopwatch.ElapsedMilliseconds);
        }

        #endregion Constructeur


        /// <summary>
        /// Test de la méthode 'LoadData' du module InputFertiModule, qui charge les parcelles grâce au module de service.
        /// </summary>
        [TestMethod]
        public void LoadFertiPlots()
        {
            try
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "[Debut] - LoadFertiPlots");

                // The modules are nested from the inside out, and the innermost settings module
                // receives null.
                InputFertiModule fertiModule = new InputFertiModule(new FertiPlotBusinessFilterModule(new InputDefaultFilterSettingsModule(null)));

                fertiModule.FertiPlotFilter = new FertiPlotFilter();
                fertiModule.FertiPlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
                // The settings object is created empty just above and then filled from the shared
                // PVContextManager settings through Copy.
                fertiModule.FertiPlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

                // The watch starts after the filter setup, so only LoadData is timed.
                StartWatch();
                // niveau PARCELLES
                fertiModule.LoadData(FertiPlotInfoLevels.Plot);

                // StopWatch is evaluated as a format argument, after CurrentItems.Count has been
                // read, so the traced time also covers that read.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, string.Format("[Fin] - LoadFertiPlots[LoadData] : {0} parcelles {1}", fertiModule.CurrentItems.Count, StopWatch()));
            }
            catch (Exception ex)
            {
                // The exception is written to the trace with the message and is not rethrown, so
                // the test method returns normally.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, string.Format("[Fin] - LoadFertiPlots[Exception] "), ex);
            }
        }

        /// <summary>
        /// Test de la méthode 'ComputeFertiAdvice' du module InputFertiModule, charge les conseils puis lance les calculs.
        /// </summary>
        [TestMethod]
        public void ComputeFertiAdvice()
        {
            try
            {
                Informations.Add("[Debut] ------- ComputeFertiAdvice");
                Informations.Add("[Debut] ------- Chargement des conseils");
                // On charge les conseils.
                AdviceFilter adviceFilter = new AdviceFilter();
                adviceFilter.DefaultFilterSettings = new DefaultFilterSettings();
                adviceFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

                adviceFilter.AdviceInfoLevel = AdviceInfoLevel.SimpleAdviceModel;
                adviceFilter.AdviceCloseState = AdviceCloseStates.NotClosed;
                adviceFilter.AdviceKind = AdviceKind.Fertilization;
                // The filter limits the load to simple advice models of fertilization kind that
                // are not closed.
                BusinessResult<AdviceCollection> result = ServiceProviderHelper<IAdviceService>.Instance.LoadAdvices(adviceFilter);

                // On failure only the first violation message is logged; FirstOrDefault yields
                // null when there are no violations.
                if (!result.IsSuccess)
                {
                    Informations.Add("Problème de chargement du conseil");
                    Informations.Add(result.Violations.Select(x => x.Message).FirstOrDefault());

                    return;
                }

                // A null collection and an empty one both end the test here, before any
                // computation.
                if (EnumerableHelper.IsNullOrEmpty(result.Value))
                {
                    Informations.Add("[Fin] ------- Aucun conseil a été chargé");

                    return;
                }

                Informations.Add("[Debut] ------- Lancement des calculs");
                // The computation only receives advices that passed both checks above.
                FertilizingManager.UpdateFertiDataFromAdvices(result.Value, true);
            }
            catch (Exception e)
            {
                Informations.Add(string.Format("[Fin] ------- ComputeFertiAdvice[Exception]{0}",e.Message));
            }

            // This line is reached after a success or a caught exception, but not after the two
            // early returns.
            Informations.Add("[Fin] ------- ComputeFertiAdvice");
        }
    }
}
