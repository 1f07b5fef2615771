/*
 * Load test that times one full load of the plot input module and writes each step, the elapsed
 * time and the plot count to the test trace. The module is built without map or visual mode, with
 * a fresh plot filter that takes the shared default filter settings. Every exception is caught and
 * written to the trace.
 */
using System;

using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// PlotLoadTest
    /// </summary>
    [TestClass()]
    public class PlotLoadTest : UnitTestPVBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotLoadTest"/> class.
        /// </summary>
        public PlotLoadTest()
        {
            // Trace mode is turned on in the constructor, so the trace writes in every test of
            // this class take effect.
            Common.TestUtils.LoadTestHelper.UseTraceMode = true;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Initializes the input plot module.
        /// </summary>
        /// <returns></returns>
        private InputPlotModule InitializeInputPlotModule()
        {
            // The module is built on nested filter modules; the innermost one is given null.
            InputPlotModule inputPlotModule = InputPlotModule.GetInitializedModule(new PlotBusinessFilterModule(new InputDefaultFilterSettingsModule(null)));

            // Map mode and visual mode are turned off, so the module runs without its display.
            inputPlotModule.IsModeMapAllowed = false;
            inputPlotModule.IsVisual = false;

            inputPlotModule.PlotFilter = new PlotFilter();

            // Copie des filtres génériques
            inputPlotModule.PlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            // As in the data generation helper, the new filter settings are filled through Copy
            // from the shared context defaults.
            inputPlotModule.PlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : InitializeInputPlotModule -- Chargement du filtre métier OK");

            return inputPlotModule;
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="inputPlotModule">The input plot module.</param>
        private void LoadData(InputPlotModule inputPlotModule)
        {
            try
            {
                inputPlotModule.LoadData();
                // Stops the "LOAD" timer started in LoadDataTest; it is reached only when LoadData
                // returns, so the elapsed time is traced only for a load that did not throw.
                string chronoTimeSpan = StopChrono("LOAD");

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : LoadData -- Chargement des données OK (" + chronoTimeSpan + ")");
            }
            catch (Exception exception)
            {
                // The exception is written to the trace and not rethrown, so LoadDataTest goes on
                // and the test does not fail.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Message : " + exception.Message);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Pile : " + exception.StackTrace);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
            }
        }

        /// <summary>
        /// Loads the data test.
        /// </summary>
        [TestMethod()]
        public void LoadDataTest()
        {
            try
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Lancement de LoadDataTest");
                InputPlotModule inputPlotModule = InitializeInputPlotModule();

                // Timing starts after the module is built, so only the data load is measured.
                StartChrono("LOAD");
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : LoadData -- START");
                LoadData(inputPlotModule);
                // Count() enumerates the current items; this line still runs after a failed load,
                // because LoadData catches its own exceptions.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : LoadData --- Nb parcelles : " + inputPlotModule.CurrentItems.Count().ToString());
            }
            catch (Exception exception)
            {
                // Exceptions from building the module or counting the plots are traced here and
                // the test still passes.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Exception dans LoadDataTest : " + exception.Message);
            }
        }

        #endregion Methods
    }
}
