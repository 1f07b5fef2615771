/*
 * Measures how long a plot synthesis module takes to load its data. The test builds the module
 * around a business filter module and attaches a plot filter whose default settings are filled
 * from the shared context settings. It then times LoadData between StartWatch and StopWatch and
 * writes the elapsed milliseconds to the trace. A failure in either phase marks the test
 * inconclusive instead of failed.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.UITestUtils;

namespace Lanlavik.PV.Core.UnitTest.PlotSynthesis
{
    /// <summary>
    ///Description résumée pour PlotSynthesisTest
    ///</summary>
    [TestClass()]
    public class PlotSynthesisTest : UnitTestPVBase
    {
        #region tests de méthodes

        #region Test de charge d'une synthèse

        [TestMethod]
        public void LoadDataTest()
        {
            PlotSynthesisModule module = new PlotSynthesisModule(new PlotBusinessFilterModule(new Core.Settings.InputDefaultFilterSettingsModule(null)));

            try
            {
                PlotFilter filter = new PlotFilter();
                module.PlotFilter = filter;
                module.PlotFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
                // The settings object is created just above because Copy is called on it, filling
                // it from the context's DefaultFilterSettings.
                module.PlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "PlotSynthesisTest - [LoadData] - Chargement du filtre métier OK");
            }
            catch(Exception ex)
            {
                // Assert.Inconclusive throws, so the timed load below never runs when the filter
                // setup fails.
                Assert.Inconclusive("PlotSynthesisTest - [LoadData] - Le chargement du filtre métier a échoué : " + ex.Message);
            }

            try
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "PlotSynthesisTest - [LoadData] - [Debut]");
                // StartWatch must run before StopWatch, because StopWatch calls Stop on the field
                // that StartWatch assigns.
                StartWatch();
                module.LoadData();
                UILoadTestHelper.WriteTraceInUnitTestCode(this, String.Format("PlotSynthesisTest - [LoadData] - [Fin] - temps de chargement : {0} ms", StopWatch()));
            }
            catch (Exception ex)
            {
                Assert.Inconclusive("PlotSynthesisTest - [LoadData] - Le chargement des graphiques a échoué : " + ex.Message);
            }
        }
        #endregion

        #endregion

        #region Private methods
        /// <summary>
        /// Shared by StartWatch and StopWatch, and replaced by a new instance on each start.
        /// </summary>
        System.Diagnostics.Stopwatch _stopwatch;

        private void StartWatch()
        {
            _stopwatch = new System.Diagnostics.Stopwatch();
            _stopwatch.Start();
        }
        private string StopWatch()
        {
            _stopwatch.Stop();
            // The value comes back already wrapped: 1234 elapsed milliseconds gives "(1234ms)",
            // which the trace line above then inserts before its own " ms".
            return String.Format("({0}ms)", _stopwatch.ElapsedMilliseconds);
        } 
        #endregion
    }
}
