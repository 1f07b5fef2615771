/*
 * Times a single load of cadastral plots through CadastralPlotDataGenerationHelper and writes the
 * elapsed milliseconds to the unit-test trace, making no assertions of its own.
 */
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.UITestUtils;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Diagnostics;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    [TestClass]
    public class InputCadastralPlotModuleTest : UnitTestPVBase
    {
        [TestMethod]
        public void LoadCadastralPlots()
        {
            // The timed span also covers building the parameters and the helper, not only
            // LoadEntities.
            Stopwatch loadTimeWatch = new Stopwatch();

            loadTimeWatch.Start();
            // The test instance is passed as UnitTestBase so the helper's trace output goes to
            // this test.
            CadastralPlotDataGenerationParameters histoParcelDataGenerationParameters = new CadastralPlotDataGenerationParameters { UnitTestBase = this, AreEntitiesLoading = true, IsThinkTimeApplying = true };
            CadastralPlotDataGenerationHelper historyDataGenerationHelper = new CadastralPlotDataGenerationHelper();
            historyDataGenerationHelper.LoadEntities(histoParcelDataGenerationParameters);
            loadTimeWatch.Stop();

            UILoadTestHelper.WriteTraceInUnitTestCode(this, "LoadCadastralPlotsInternalTest : " + loadTimeWatch.ElapsedMilliseconds.ToString() + " ms");
        }
    }
}
